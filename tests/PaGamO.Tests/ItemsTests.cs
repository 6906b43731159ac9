/*
 * Exercises the shop, bag, forge, daily reward, gifts and map backpack against the GameServer,
 * checking the client's game character, screen texts and the server's bag rows. OnMap lets a test
 * edit the server's data before the map loads, so the client starts from it; InBag writes bag rows
 * and ServerCount reads them back. Tap waits for a path, then clicks and runs frames for panel
 * animations. The asserts trace from student01's untouched state: 1000 money, as the shop-limits
 * test checks, and 2 of item 4, which buying raises to 4, selling one lowers to 1 and the daily
 * reward raises to 3.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Stubs.Server;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace PaGamO.Tests
{
	public class ItemsTests
	{
		/// <summary>
		/// Scene-object path prefixes; Bag and Items point into the first page of each swipe list.
		/// </summary>
		const string Screens = "GUIs/UI/Scenes/", Shop = Screens + "Shop/SceneObject/", Checkout = Shop + "ModalCheckout/", Sell = Shop + "ModalSell/",
			Bag = Shop + "SwipeBagPanel/swipePage/Viewport/Content/ItemsPage(Clone)/", Forge = Screens + "Forge/SceneObject/",
			Recipes = Forge + "ForgePanel/swipePage/Viewport/Content/ForgePage/", Rewards = Screens + "MainMenu/SceneObject/CanvasDailyReward/ModalDailyRewards/",
			Map = Screens + "HexagonMap/SceneObject/", Info = Map + "HexagonInfoPanel/", Backpack = Map + "PanelBackpack/",
			Items = Backpack + "BackpackFrame/swipePage/Viewport/Content/ItemPage(Clone)/", Confirm = "Persistent/ModalFactory/ModalConfirm/modalPanelObject/btnPositive";
		/// student01 on the map's MainMenu; setup changes the player on the server first (bag, money).
		static Game OnMap(Action<GameServer> setup = null)
		{
			var game = new Game();
			// Runs before EnterMap, so the client reads the changed bag or money when it loads.
			setup?.Invoke(game.Server);
			game.EnterMap();
			return game;
		}

		/// Puts count of the monster in the player's bag (on the server).
		static void InBag(GameServer server, int monsterId, int count)
		{
			var bag = server.FindUser("student01")["bag"].AsArray();
			// Finds an existing row for the monster; a new row gets id 10 + monsterId, for example
			// 16 for monster 6, and both count fields are set to count.
			var row = bag.FirstOrDefault(r => (int)r["monster_id"] == monsterId);
			if (row == null) bag.Add(row = new JsonObject { ["id"] = 10 + monsterId, ["monster_id"] = monsterId });
			row["count"] = count;
			row["count_in_bag"] = count;
		}

		static int ServerCount(Game game, string account, int monsterId) =>
			(int?)game.Server.FindUser(account)["bag"].AsArray().FirstOrDefault(r => (int)r["monster_id"] == monsterId)?["count_in_bag"] ?? 0;

		static Gamecharacter Gc => UserManager.Instance.CurrentGc();

		static void Open(Game game, string screen)
		{
			game.Click(Screens + "MainMenu/SceneObject/MainMenu/btn" + screen);
			// Waits for the opened screen's SceneObject to exist.
			game.RunUntil(() => game.Find(Screens + screen + "/SceneObject") != null);
			FrameLoop.RunFrames(120); // the shelves' animation
		}

		static void OpenForge(Game game)
		{
			game.OpenMap();
			const string menu = "MapSceneManager/GUIs/UI/MapMenu/";
			game.Click(menu + "btnMore");
			// The forge is reached through the map menu's "more" panel, whose button appears only
			// after it opens.
			game.RunUntil(() => game.Find(menu + "topMenuPanel/Content/Forge/Frame/btnForge") != null);
			game.Click(menu + "topMenuPanel/Content/Forge/Frame/btnForge");
			game.RunUntil(() => game.Find(Forge) != null);
			FrameLoop.RunFrames(60);
		}

		/// Taps the button at path (once it is shown) the given times.
		static void Tap(Game game, string path, int times = 1)
		{
			// Waits up to 300 for the path, then 10 more frames before tapping it the given number
			// of times.
			game.RunUntil(() => game.Find(path) != null, 300);
			FrameLoop.RunFrames(10);
			for (var i = 0; i < times; i++) Tap(game.Find(path));
		}

		static void Tap(GameObject button)
		{
			Assert.True(UIInput.Click(button), "no button");
			FrameLoop.RunFrames(60); // the panels' animations
		}

		static GameObject ShopItem(string name) =>
			UnityEngine.Object.FindObjectsOfType<ShopItemFrame>().First(f => f.txtName.text == name).gameObject;

		[Fact]
		public void BuyingLowersTheMoneyAndAddsTheItemToTheBag()
		{
			using var game = OnMap();
			Open(game, "Shop");
			Tap(ShopItem("P_EnergyPill1"));
			Tap(game, Checkout + "btnAdd");
			Tap(game, Checkout + "btnBuy");
			// Two pills cost 400, taking money from 1000 to 600 and the bag count from 2 to 4; the
			// new balance arrives after the server's answer, hence the wait.
			game.RunUntil(() => Gc.money == 600);
			Assert.Equal(4, Gc.GetItemCountInBag(4));
			Assert.Contains("Shop/BuyingComplete", game.Screen);
			Assert.Equal(600, (int)game.Server.FindUser("student01")["gc"]["money"]);
		}

		[Fact]
		public void ShopChecksTheAmountTheMoneyAndTheUniqueItemLimit()
		{
			using var game = OnMap();
			Open(game, "Shop");
			Tap(ShopItem("P_Territory"));
			// Subtract takes the default amount of 1 to 0, which buying refuses.
			Tap(game, Checkout + "btnSubtract");
			Tap(game, Checkout + "btnBuy");
			Assert.Contains("Shop/NoSelectiveAmount", game.Screen);
			Tap(game, Checkout + "btnAdd", 3);
			Assert.Contains("Shop/NoEnoughMoney", game.Screen);
			// The adds take the amount from 0 to 2, the third is refused for money, and the amount
			// stops at 2.
			Assert.Equal("2", game.Find(Checkout + "txtAmount").GetComponent<UnityEngine.UI.Text>().text);
			Tap(game, Checkout + "btnClose");
			Tap(ShopItem("junior_high_parachute"));
			Tap(game, Checkout + "btnAdd");
			// The parachute is a unique item, so adding a second one is refused, and no buy_items
			// request was ever sent.
			Assert.Contains("Shop/UniquePurchase", game.Screen);
			Assert.DoesNotContain(game.Server.Requests, r => r.Contains("buy_items"));
			Assert.Equal(1000, Gc.money);
		}

		[Fact]
		public void SellingFromTheBagRaisesTheMoneyAndLowersTheCount()
		{
			using var game = OnMap();
			Open(game, "Shop");
			Tap(game, Shop + "btnStoreBag");
			Tap(game, Bag + "Item0");
			// In the sell modal the amount starts at 0, so one add sells one item: money rises by
			// 100 to 1100, and the count falls from 2 to 1 on both sides.
			Tap(game, Sell + "btnAdd");
			Tap(game, Sell + "btnSell");
			game.RunUntil(() => Gc.money == 1100);
			Assert.Equal(1, Gc.GetItemCountInBag(4));
			Assert.Equal(1, ServerCount(game, "student01", 4));
			Assert.Contains("Shop/SellingComplete", game.Screen);
		}

		[Fact]
		public void UsingAMaterialFromTheBagOpensTheForge()
		{
			using var game = OnMap(s => InBag(s, 6, 2));
			Open(game, "Shop");
			Tap(game, Shop + "btnStoreBag");
			Tap(game, Shop + "GroupButtons/GroupBagButtons/ButtonMaterial");
			Tap(game, Bag + "Item0");
			Tap(game, Sell + "btnUse");
			// Using a material switches to the Forge screen with its recipes listed.
			Assert.True(game.RunUntil(() => game.Find(Recipes + "Item0") != null), game.Screen);
			Assert.Equal("Forge", ScenesController.CurrentScreenName);
		}

		[Fact]
		public void ForgingMakesTheRecipesItem()
		{
			using var game = OnMap(s => InBag(s, 6, 2));
			OpenForge(game);
			Tap(game, Recipes + "Item0");
			Tap(game, Forge + "ModalForge/btnForge");
			Assert.True(game.RunUntil(() => game.Find(Forge + "modalForgeSuccess") != null), game.Screen);
			Assert.Equal("P_Territory", game.Find(Forge + "modalForgeSuccess/itemName")?.GetComponent<UnityEngine.UI.Text>().text);
			Assert.Equal(900, Gc.money);
			Assert.Equal(0, Gc.GetItemCountInBag(6));
			// The first material recipe uses both units of item 6 and 100 money (1000 to 900), and
			// adds one item 3, shown as P_Territory.
			Assert.Equal(1, ServerCount(game, "student01", 3));
		}

		[Fact]
		public void ForgeChecksLevelMaterialsAndMoney()
		{
			using (var game = OnMap())
			{
				OpenForge(game);
				Tap(game, Recipes + "Item0");
				Tap(game, Forge + "ModalForge/btnForge");
				// Without materials the recipe is refused; the Prop tab's first recipe is then
				// refused for level.
				Assert.Contains("Forge/CraftMaterialWrong", game.Screen);
				Tap(game, Forge + "ModalForge/btnClose");
				Tap(game, Forge + "SwitchGroup/Prop");
				Tap(game, Recipes + "Item0");
				Tap(game, Forge + "ModalForge/btnForge");
				Assert.Contains("Forge/CraftLevelWrong", game.Screen);
			}
			using (var game = OnMap(s => { InBag(s, 6, 2); s.FindUser("student01")["gc"]["money"] = 50; }))
			{
				OpenForge(game);
				Tap(game, Recipes + "Item0");
				Tap(game, Forge + "ModalForge/btnForge");
				// With materials but only 50 money the recipe is refused locally, so no craft
				// request is sent.
				Assert.Contains("Forge/CraftMoneyWrong", game.Screen);
				Assert.DoesNotContain(game.Server.Requests, r => r.EndsWith("/craft"));
			}
		}

		[Fact]
		public void DailyRewardIsCollectedOnce()
		{
			using var game = OnMap();
			Tap(game, Rewards + "btnCollect");
			Assert.True(game.RunUntil(() => DailyRewardsManager.Instance.DailyRewards().hasReceivedToday));
			// The reward adds one item 4, taking the server count from 2 to 3.
			Assert.Equal(3, ServerCount(game, "student01", 4));
			MapSceneManager.Instance.ReloadScene(); // the map loads again (as after a relocation): no second reward
			// Waits for the third daily_rewards request after the reload; get_daily_reward.json
			// must still have been requested only once.
			Assert.True(game.RunUntil(() => game.Server.Requests.Count(r => r.EndsWith("daily_rewards")) == 3 && game.MapLoaded), game.Screen);
			FrameLoop.RunFrames(60);
			Assert.Null(game.Find(Rewards + "btnCollect"));
			Assert.Single(game.Server.Requests, r => r.EndsWith("get_daily_reward.json"));
		}

		[Fact]
		public void GiftGoesToAFriendAtMostFiveAtATime()
		{
			using var game = OnMap(s => InBag(s, 1, 6));
			Open(game, "Shop");
			Tap(game, Shop + "btnStoreBag");
			Tap(game, Bag + "Item1");
			// Six units are over the gift limit; one subtract leaves 5, which is accepted, so
			// student02 gets 5 and student01 keeps 1 of its 6.
			Tap(game, Sell + "btnAdd", 6);
			Tap(game, Sell + "btnGift");
			Assert.Contains("Gift/Error/reach_limit", game.Screen);
			Tap(game, Sell + "btnSubtract");
			Tap(game, Sell + "btnGift");
			Assert.True(game.RunUntil(() => game.Find("PanelGiftList/panelObject/scrollPanel/Friend/btnGift") != null), game.Screen);
			Tap(game, "PanelGiftList/panelObject/scrollPanel/Friend/btnGift");
			Assert.True(game.RunUntil(() => ServerCount(game, "student02", 1) == 5));
			Assert.Equal(1, ServerCount(game, "student01", 1));
			Assert.True(game.RunUntil(() => game.Screen.Contains("Gift/Sent")), game.Screen);
		}

		/// On the map: taps the land (hx, hy) and waits for its info panel.
		static void SelectLand(Game game, int hx, int hy)
		{
			game.TapHexagon(hx, hy);
			// Waits until the selected hexagon's hx matches and the info panel shows a land level.
			Assert.True(game.RunUntil(() => HexagonSelectManager.Instance.SelectedHexagon?.HexCoord.hx == hx && HexagonInfoPanel.Instance.landLevel.text != ""), game.Screen);
			FrameLoop.RunFrames(60);
		}

		/// Selects own land, opens the backpack and uses the item in the frame named.
		static Game UseFromBackpack(Game game, string frame)
		{
			game.OpenMap();
			// Land (0, 0) is the player's own land in these tests.
			SelectLand(game, 0, 0);
			Tap(game, Info + "btnBackpack");
			Tap(game, Items + frame);
			Tap(game, Backpack + "ItemDescPanel/btnUse");
			return game;
		}

		[Fact]
		public void UsingAPropFromTheBackpackOnOwnLandSpendsIt()
		{
			using var game = UseFromBackpack(OnMap(), "Item0");
			Assert.True(game.RunUntil(() => ServerCount(game, "student01", 4) == 1), game.Screen);
			// Using one item 4 lowers the count from 2 to 1, and the server's quota reads 25
			// afterwards.
			Assert.Equal(25, (int)game.Server.FindUser("student01")["gc"]["quota"]);
			Assert.True(game.RunUntil(() => Gc.GetItemCountInBag(4) == 1));
		}

		[Fact]
		public void UsingABombFromTheBackpackTargetsTheLand()
		{
			using var game = UseFromBackpack(OnMap(s => InBag(s, 5, 1)), "Item2");
			Assert.True(game.RunUntil(() => ServerCount(game, "student01", 5) == 0), game.Screen);
			// A bomb goes through the backpack's place_item request.
			Assert.Contains("POST /api/backpack/place_item", game.Server.Requests);
		}

		[Fact]
		public void UsingAParachuteAsksFirst()
		{
			using var game = UseFromBackpack(OnMap(s => InBag(s, 8, 1)), "Item2");
			// The parachute is not spent until the confirm modal is accepted, after which the map
			// loads again.
			Assert.Equal(1, ServerCount(game, "student01", 8));
			Tap(game, Confirm);
			Assert.True(game.RunUntil(() => ServerCount(game, "student01", 8) == 0), game.Screen);
			Assert.True(game.RunUntil(() => game.MapLoaded), game.Screen);
		}

		[Fact]
		public void MonsterIsTakenBackFromOwnLandOnly()
		{
			using var game = OnMap(s =>
			{
				// Adds monster 2 to student01's first land and monster 1 to student02's first
				// land.
				s.FindUser("student01")["lands"][0].AsArray().Add(2);
				s.FindUser("student02")["lands"][0].AsArray().Add(1);
			});
			game.OpenMap();
			SelectLand(game, 0, 0);
			Tap(game, Info + "panelMonsters/btnMonster1");
			Tap(game, Confirm);
			// Taking monster 2 back puts one in the bag and leaves student01's first land with 3
			// entries.
			Assert.True(game.RunUntil(() => ServerCount(game, "student01", 2) == 1), game.Screen);
			Assert.Equal(3, game.Server.FindUser("student01")["lands"][0].AsArray().Count);
			SelectLand(game, 5, 5);
			Tap(game, Info + "panelMonsters/btnMonster1");
			// Land (5, 5) is refused with a local tip, so only the first take_back_monster request
			// is recorded.
			Assert.Contains("Map/Tip/LandHasMonster", game.Screen);
			Assert.Single(game.Server.Requests, r => r.EndsWith("take_back_monster"));
		}
	}
}
