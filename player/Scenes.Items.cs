using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace PaGamO.Player
{
	/// The item screens (Shop, Forge) and their pages, and the item objects of the map (backpack, props effect, gifts).
	public static partial class Scenes
	{
		/// A button's call kept in scene data (Unity's persistent onClick call): calls the target's method by name.
		public sealed class ButtonCall : MonoBehaviour
		{
			public Component target;
			public string method;

			void Awake() => GetComponent<Button>().onClick.AddListener(() => target.SendMessage(method));
		}

		static partial void RegisterItems()
		{
			Resources.RegisterPrefab("Prefabs/Shop/Shop", ShopPrefab);
			Resources.RegisterPrefab("Prefabs/Shop/ShopItemsPage", () => FramesPage<ShopItemPage, ShopItemFrame>("ShopItemsPage", (page, frames) =>
			{
				page.items = frames;
				page.shelves = new List<GameObject> { Go(page.gameObject, "Shelf0"), Go(page.gameObject, "Shelf1"), Go(page.gameObject, "Shelf2") };
			}, frame => (frame.btnItem, frame.checkoutPanel) = (frame.GetComponent<Button>(), None<ModalCheckout>())));
			Resources.RegisterPrefab("Prefabs/Shop/ItemsPage", () => FramesPage<BagItemPage, BagItemFrame>("ItemsPage",
				(page, frames) => page.itemFrames = frames, frame => (frame.btnItem, frame.sellPanel) = (frame.GetComponent<Button>(), None<ModalSell>())));
			Resources.RegisterPrefab("Prefabs/Forge/Forge", ForgePrefab);
			Resources.RegisterPrefab("Prefabs/Forge/ForgePage", () => ForgePage(null).gameObject);
		}

		/// An empty reference in scene data (Unity's "None"), for a field the code sets at run time: no placeholder fills it.
		static T None<T>() where T : Component
		{
			var go = new GameObject("None");
			var none = go.AddComponent<T>();
			UnityEngine.Object.DestroyImmediate(go);
			return none;
		}

		/// A screen's root (SceneObject) and the hidden object it shows.
		static SceneObject ItemScreen(string name)
		{
			var screen = Ui<SceneObject>(null, name);
			screen.sceneObject = Go(screen.gameObject, "SceneObject");
			screen.sceneObject.SetActive(false);
			return screen;
		}

		/// A page of 9 hidden frames, each a button (shown when an item is set).
		static GameObject FramesPage<TPage, TFrame>(string name, System.Action<TPage, List<TFrame>> setFrames, System.Action<TFrame> setFrame)
			where TPage : Component where TFrame : Component
		{
			var page = Ui<TPage>(null, name);
			var frames = new List<TFrame>();
			for (var i = 0; i < 9; i++)
			{
				var frame = Child<Button>(page.gameObject, "Item" + i).gameObject.AddComponent<TFrame>();
				setFrame(frame);
				frame.gameObject.SetActive(false);
				frames.Add(frame);
			}
			setFrames(page, frames);
			return page.gameObject;
		}

		static Button OnClick(Button button, Component target, string method)
		{
			var call = button.gameObject.AddComponent<ButtonCall>();
			call.target = target;
			call.method = method;
			return button;
		}

		/// The checkout and sell modals: amount buttons and a close button, hidden until an item is chosen.
		static T ShopModal<T>(GameObject parent, string name) where T : ModalShopItem
		{
			var modal = Child<T>(parent, name);
			OnClick(Child<Button>(modal.gameObject, "btnAdd"), modal, nameof(ModalShopItem.AddAmount));
			OnClick(Child<Button>(modal.gameObject, "btnSubtract"), modal, nameof(ModalShopItem.SubtractAmount));
			OnClick(Child<Button>(modal.gameObject, "btnClose"), modal, nameof(ModalShopItem.AnimationClosing));
			modal.gameObject.SetActive(false);
			return modal;
		}

		/// The Shop screen: the shop's and the bag's swipe panels, the kind buttons of each, checkout and sell.
		static GameObject ShopPrefab()
		{
			var screen = ItemScreen(ScenesHexagonMap.ScreenShop);
			var shop = screen.sceneObject.AddComponent<ShopScreen>();
			var root = shop.gameObject;
			shop.shopPanel = Child<ShopPanel>(root, "SwipeShopPanel");
			shop.shopPanel.swipePage = Child<SwipePage>(shop.shopPanel.gameObject, "swipePage");
			shop.bagPanel = Child<BagPanel>(root, "SwipeBagPanel");
			shop.bagPanel.swipePage = Child<SwipePage>(shop.bagPanel.gameObject, "swipePage");
			shop.checkoutPanel = ShopModal<ModalCheckout>(root, "ModalCheckout");
			shop.btnBuy = CommonButtonChild(shop.checkoutPanel.gameObject, "btnBuy");
			shop.sellPanel = ShopModal<ModalSell>(root, "ModalSell");
			shop.sellPanel.bagItemFrame = None<BagItemFrame>();
			shop.sellPanel.btnSell = CommonButtonChild(shop.sellPanel.gameObject, "btnSell");
			shop.sellPanel.btnUse = CommonButtonChild(shop.sellPanel.gameObject, "btnUse");
			shop.sellPanel.btnGift = CommonButtonChild(shop.sellPanel.gameObject, "btnGift");
			OnClick(Child<Button>(root, "btnStoreBag"), shop, nameof(ShopScreen.ToggleStoreBag));
			var groups = Go(root, "GroupButtons");
			Set(shop, "groupButtonParent", groups);
			foreach (var group in new[] { "Shop", "Bag" })
			{
				var buttons = Go(groups, "Group" + group + "Buttons");
				foreach (var kind in new[] { "ButtonAll", "ButtonMonster", "ButtonProp", "ButtonLand", "ButtonMaterial" })
				{
					if (group == "Bag" || kind != "ButtonMaterial") Child<ToggleButton>(buttons, kind);
				}
			}
			return screen.gameObject;
		}

		/// A forge page: 9 recipe frames.
		static ForgeItemsPage ForgePage(GameObject parent)
		{
			var page = Ui<ForgeItemsPage>(parent, "ForgePage");
			page.itemFrames = new List<ForgeItemFrame>();
			for (var i = 0; i < 9; i++)
			{
				var frame = Child<Button>(page.gameObject, "Item" + i).gameObject.AddComponent<ForgeItemFrame>();
				frame.btnItem = frame.GetComponent<Button>();
				page.itemFrames.Add(frame);
			}
			return page;
		}

		/// The Forge screen: the kind switch (terrain, prop, and the tag showing the current one), the recipe pages, the
		/// recipe modal with its materials, and the success, level-up and new-recipe panels.
		static GameObject ForgePrefab()
		{
			var screen = ItemScreen(ScenesHexagonMap.ScreenForge);
			var forge = screen.sceneObject.AddComponent<ForgePanelController>();
			var root = forge.gameObject;
			var switches = Go(root, "SwitchGroup");
			var tag = Child<Button>(switches, "CurrentTag");
			Go(tag.gameObject, "TerrainIcon");
			Go(tag.gameObject, "PropIcon");
			Child<Text>(tag.gameObject, "Text");
			Set(forge, "btnSwitchGroup", new[] { Child<Button>(switches, "Terrain"), Child<Button>(switches, "Prop"), tag });
			var level = Child<Text>(root, "level");
			level.text = "1";
			Set(forge, "level", level);
			var panel = Child<ForgePanel>(root, "ForgePanel");
			panel.swipePage = Child<SwipePage>(panel.gameObject, "swipePage");
			ForgePage(panel.swipePage.content.gameObject);
			Set(forge, "forgePanel", panel);

			var modal = Child<ModalForge>(root, "ModalForge");
			Set(modal, "btnForge", Child<Button>(modal.gameObject, "btnForge"));
			Set(modal, "btnClose", Child<Button>(modal.gameObject, "btnClose"));
			var materials = new List<ForgeMaterial>();
			for (var i = 0; i < 3; i++) materials.Add(Child<Button>(modal.gameObject, "Material" + i).gameObject.AddComponent<ForgeMaterial>());
			Set(modal, "materialList", materials);
			modal.gameObject.SetActive(false);
			Set(forge, "modalForge", modal);

			var success = Go(root, "modalForgeSuccess");
			Set(forge, "btnSuccessGroup", Child<Button>(success, "btnSuccessGroup"));
			Set(forge, "itemName", Child<Text>(success, "itemName"));
			Set(forge, "successfulItemImg", Child<PropImage>(success, "successfulItemImg"));
			success.SetActive(false);
			Set(forge, "modalForgeSuccess", success);
			var levelUp = Go(Go(root, "LevelUp"), "levelUpGroup");
			levelUp.AddComponent<FadeIn>();
			Set(forge, "levelUpText", Child<Text>(levelUp, "levelUpText"));
			levelUp.transform.parent.gameObject.SetActive(false);
			Set(forge, "levelUpGroup", levelUp);
			var newRecipe = Go(Go(root, "NewRecipe"), "newRecipePanel");
			Set(forge, "btnConfirmNewRecipeGroup", Child<Button>(newRecipe.transform.parent.gameObject, "btnConfirmNewRecipeGroup"));
			Set(forge, "newOpenedItemName", Child<Text>(newRecipe, "newOpenedItemName"));
			Set(forge, "newRecipeItemImg", Child<PropImage>(newRecipe, "newRecipeItemImg"));
			newRecipe.transform.parent.gameObject.SetActive(false);
			Set(forge, "newRecipePanel", newRecipe);
			return screen.gameObject;
		}

		/// The daily rewards modal of the MainMenu screen: seven days and the collect button. It is active (DailyRewardsManager
		/// finds it by path) and hides itself when today's reward is collected.
		static partial void MainMenuItems(GameObject sceneObject)
		{
			var modal = Child<ModalDailyRewards>(Go(sceneObject, "CanvasDailyReward"), "ModalDailyRewards");
			modal.rewards = new DailyRewardsItem[7];
			for (var i = 0; i < 7; i++) modal.rewards[i] = Child<DailyRewardsItem>(modal.gameObject, "Day" + (i + 1));
			modal.btnCollect = CommonButtonChild(modal.gameObject, "btnCollect");
		}

		/// The map's item objects: the backpack (PanelBackpack: item pages and the item's description), the gift list, and the
		/// props effect modal among the persistent modals.
		static partial void MapItems(GameObject map)
		{
			var ui = map.transform.Find("GUIs/UI").gameObject;
			var backpack = Ui<BackpackPanel>(ui.transform.Find("Scenes/HexagonMap/SceneObject").gameObject, "PanelBackpack");
			var frame = backpack.backpackFrame = Ui<BackpackFrame>(backpack.gameObject, "BackpackFrame");
			var desc = backpack.itemDescPanel = frame.itemDescPanel = Ui<ItemDescPanel>(backpack.gameObject, "ItemDescPanel");
			desc.backpackFrame = frame;
			desc.itemFrame = None<ItemFrame>();
			desc.btnUse = CommonButtonChild(desc.gameObject, "btnUse");
			desc.btnGift = CommonButtonChild(desc.gameObject, "btnGift");
			frame.swipePage = Child<SwipePage>(frame.gameObject, "swipePage");
			var page = Child<ItemPage>(frame.gameObject, "ItemPage");
			page.items = new List<ItemFrame>();
			for (var i = 0; i < 8; i++)
			{
				var button = Child<Button>(page.gameObject, "Item" + i);
				var item = button.gameObject.AddComponent<ItemFrame>();
				item.itemDescPanel = desc;
				OnClick(button, item, nameof(ItemFrame.ShowItemDesc));
				page.items.Add(item);
			}
			page.gameObject.SetActive(false);
			frame.defaultPage = page.gameObject;

			var gifts = Ui<PanelGiftList>(ui, "PanelGiftList");
			gifts.panelObject = Go(gifts.gameObject, "panelObject");
			gifts.btnBack = Child<Button>(gifts.panelObject, "btnBack");
			gifts.btnSearch = Child<Button>(gifts.panelObject, "btnSearch");
			gifts.btnClear = Child<Button>(gifts.panelObject, "btnClear");
			gifts.ifSearch = Child<InputField>(gifts.panelObject, "ifSearch");
			gifts.scrollPanelController = Child<ScrollPanelController>(gifts.panelObject, "scrollPanel");
			var friend = Child<GiftListFrame>(gifts.scrollPanelController.gameObject, "Friend");
			friend.btnGift = Child<Button>(friend.gameObject, "btnGift");
			gifts.scrollPanelController.scrollItems = new List<GameObject> { friend.gameObject };
			gifts.panelObject.SetActive(false);

			var factory = ModalFactory.Instance;
			if (factory.modals.Any(m => m.name == "HexModalPropsEffect")) return;
			var effect = Child<ModalPropsEffect>(factory.gameObject, "HexModalPropsEffect");
			effect.panelPutMonster = Child<Image>(effect.gameObject, "monster").gameObject;
			factory.modals = factory.modals.Append(effect).ToArray();
		}
	}
}
