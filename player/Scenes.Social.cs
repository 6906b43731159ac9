/*
 * Registers builders for the friends and mission screens and for the ranking panel, rank rows and
 * drop-down items. MapSocial adds a DirtyWords filter to a map object and puts the message,
 * ranking and contest objects under its GUIs/UI child. Builders create UI objects with Ui, give
 * them fixed sizes with Sized, and wire fields either directly or through Set, which also reaches
 * private fields and throws MissingFieldException for an unknown name. Each list is seeded with
 * exactly one item object, and the screen builders return the parent of the screen object rather
 * than the object itself.
 */
using System.Linq;
using DirtyWords.Data;
using DirtyWords.Manager;
using DirtyWords.Provider;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PaGamO.Player
{
	/// Friends, messages, rankings, missions and the contest course: their screens, prefabs and map objects, and the
	/// DirtyWords filter that masks other players' names (its word list ships under Resources/DirtyWords).
	public static partial class Scenes
	{
		/// <summary>
		/// Resource path without an extension, loaded as a TextAsset in MapSocial.
		/// </summary>
		const string DirtyWordList = "DirtyWords/names";

		static partial void RegisterSocial()
		{
			Resources.RegisterPrefab(ScreenPath(ScenesHexagonMap.ScreenFriend), FriendsScreen);
			// The friend row template is a root object, since its parent is null, sized 600×120.
			Resources.RegisterPrefab(PanelFriends.PrefabPath, () => Sized(Ui<FriendsFrame>(null, "FriendsFrame"), 600, 120).gameObject);
			Resources.RegisterPrefab(ScreenPath(ScenesHexagonMap.ScreenMission), MissionScreen);
			Resources.RegisterPrefab("Prefabs/Ranking/PanelRanking", RankingPanelPrefab);
			Resources.RegisterPrefab("Prefabs/Ranking/BlockRanks", () => SocialList<ListViewSimple>(null, "BlockRanks").gameObject);
			// Five paths are registered, one per kind. For example, "No1" gives
			// "Prefabs/Ranking/RankNo1", built as an object named "RankNo1"; each lambda captures
			// its own iteration's kind.
			foreach (var kind in new[] { "No1", "No2", "No3", "Self", "General" })
				Resources.RegisterPrefab("Prefabs/Ranking/Rank" + kind, () => Sized(Ui<RankItem>(null, "Rank" + kind), 600, 100).gameObject);
			Resources.RegisterPrefab("Prefabs/Ranking/DropDownMenuItem", () =>
			{
				var item = Sized(Ui<DropDownMenuItem>(null, "DropDownMenuItem"), 600, 100);
				item.toggleButton = Ui<ToggleButton>(item.gameObject, "toggleButton");
				return item.gameObject;
			});
		}

		static partial void MapSocial(GameObject map)
		{
			// The filter is wired in this order: the source, then the provider that receives it as
			// a one-element array, then the manager that receives the provider.
			var holder = Go(map, "DirtyWords");
			// The Source is a ScriptableObject made in memory and is not attached to any object.
			var source = ScriptableObject.CreateInstance<Source>();
			source.sourceName = "names";
			source.resource = Resources.Load<TextAsset>(DirtyWordList);
			var provider = holder.AddComponent<DirtyWordProvider>();
			Set(provider, "sources", new[] { source });
			Set(holder.AddComponent<DirtyWordManager>(), "dirtyWordProvider", provider);

			// Transform.Find returns null when GUIs/UI is absent, and .gameObject then throws, so
			// the map must already have that path.
			var ui = map.transform.Find("GUIs/UI").gameObject;
			MessageObjects(ui);
			// The ranking canvas is created with only a RectTransform, and no field refers to it.
			Ui(ui, "CanvasRanking");
			EsportObjects(ui);
		}

		/// The message centre (UserInfo's messagePanel) and the preset-message modal (HexagonInfoPanel's sendMessagePanel).
		static void MessageObjects(GameObject ui)
		{
			var panel = Ui<MessagePanel>(ui, "MessagePanel");
			// The assignment sets the panel's field and keeps the slide-down object, sized
			// 1080×1920, for the children below.
			var slide = panel.slideDownPanel = Sized(Ui<RectTransform>(panel.gameObject, "slideDownPanel"), 1080, 1920).gameObject;
			var tabs = Ui<ToggleGroup>(slide, "tabs");
			(panel.togglePublicMsg, panel.toggleGroupMsg, panel.togglePrivateMsg) = (Tab(tabs, "togglePublicMsg"), Tab(tabs, "toggleGroupMsg"), Tab(tabs, "togglePrivateMsg"));
			// messageItems starts with a single item placed under a "messages" child.
			panel.messageItems = new[] { Ui<MessageItem>(Ui(slide, "messages"), "messageItem") }.ToList();
			var detail = panel.modalMsgDetail = Ui<ModalMessageDetail>(slide, "modalMsgDetail");
			// The detail modal starts at its own closedScale.
			detail.transform.localScale = detail.closedScale;
			// The inner assignment stores the text component first, then a TMP_TextLink is added
			// to that same object.
			detail.textLinkTitle = (detail.txtTitle = Ui<TextMeshProUGUI>(detail.gameObject, "txtTitle")).gameObject.AddComponent<TMP_TextLink>();
			detail.textLinkContent = (detail.txtContent = Ui<TextMeshProUGUI>(detail.gameObject, "txtContent")).gameObject.AddComponent<TMP_TextLink>();

			var sendPanel = Ui<SendMessagePanel>(ui, "SendMessagePanel");
			var send = sendPanel.modalSendMessage = Ui<ModalSendMessage>(sendPanel.gameObject, "modalSendMessage");
			send.txtRemain = Ui<Text>(send.gameObject, "txtRemain");
			// The QUOTA parameter in this text is filled in by the I2 LocalizationParamsManager
			// added on the next line.
			send.txtRemain.text = "{[QUOTA]}";
			send.txtRemain.gameObject.AddComponent<I2.Loc.LocalizationParamsManager>();
			(send.scrollerContent, send.scrollPanelController) = ScrollList<SendMessageItem>(send.gameObject, "scrollerContent", "message");
		}

		/// A list that ScrollPanelController fills: its content under owner and a first item there, cloned for each further entry.
		static (ScrollerContentCaculator, ScrollPanelController) ScrollList<TItem>(GameObject owner, string content, string item) where TItem : Component
		{
			var list = Ui<ScrollerContentCaculator>(owner, content);
			// The controller goes on the owner itself, while the content and its first item sit
			// below it.
			var controller = owner.AddComponent<ScrollPanelController>();
			controller.scrollItems = new[] { Ui<TItem>(list.gameObject, item).gameObject }.ToList();
			return (list, controller);
		}

		static Toggle Tab(ToggleGroup tabs, string name)
		{
			var tab = Ui<Toggle>(tabs.gameObject, name);
			// Joining the group lets only one of these tabs be on at a time.
			tab.group = tabs;
			return tab;
		}

		// A list whose items go under a "Content" child sized like a phone screen.
		static T SocialList<T>(GameObject parent, string name) where T : ListView
		{
			var list = Sized(Ui<T>(parent, name), 1000, 1600);
			// The list's listview is this separate Content child, which has the same 1000×1600
			// size as the list.
			list.listview = Sized(Ui<RectTransform>(list.gameObject, "Content"), 1000, 1600);
			return list;
		}

		static GameObject FriendsScreen()
		{
			var screen = Screen(null, ScenesHexagonMap.ScreenFriend).sceneObject;
			// The screen object starts hidden.
			screen.SetActive(false);
			var panel = screen.AddComponent<PanelFriends>();
			panel.tabFriends = Sized(Ui<PanelTabFriend>(screen, "tabFriends"), 1000, 1600);
			panel.tabFriends.listFriends = Sized(Ui<ListViewLayout>(panel.tabFriends.gameObject, "listFriends"), 1000, 1200);
			panel.tabFriends.listFriends.isVertical = true;
			// Here listview is the list's own transform, unlike SocialList, which uses a Content
			// child.
			panel.tabFriends.listFriends.listview = panel.tabFriends.listFriends.transform;
			var add = panel.tabAddFriend = Sized(Ui<PanelTabAddFriend>(screen, "tabAddFriend"), 1000, 1600);
			(add.requestPanel, add.listRequests) = FriendList(add.gameObject, "requestPanel", "listRequests");
			(add.searchPanel, add.listSearches) = FriendList(add.gameObject, "searchPanel", "listSearches");
			// Only the request panel starts active in the add-friend tab.
			add.searchPanel.SetActive(false);
			return screen.transform.parent.gameObject;
		}

		static (GameObject, ListViewLayout) FriendList(GameObject tab, string panelName, string listName)
		{
			var panel = Ui(tab, panelName);
			var list = Sized(Ui<ListViewLayout>(panel, listName), 1000, 1200);
			list.isVertical = true;
			list.listview = list.transform;
			return (panel, list);
		}

		static GameObject MissionScreen()
		{
			var screen = Screen(null, ScenesHexagonMap.ScreenMission).sceneObject;
			screen.SetActive(false);
			var panel = screen.AddComponent<MissionPanel>();
			// Each hint gets a holder with a TextMeshPro "Text" child, and .parent gives back the
			// holder, which is what the field receives.
			foreach (var hint in new[] { "hintWithOwl", "hintNoOwl" }) Set(panel, hint, Ui<TextMeshProUGUI>(Ui(screen, hint), "Text").transform.parent.gameObject);
			var items = Ui(screen, "missionItemParent");
			Set(panel, "missionItemParent", items);
			var item = Ui<MissionItem>(items, "missionItem");
			// Each frame object carries a Button plus an Image, and the field receives the Image.
			foreach (var frame in new[] { "frameActive", "frameNormal" }) Set(item, frame, Ui<Button>(item.gameObject, frame).gameObject.AddComponent<Image>());
			Set(item, "testProgress", Ui<Text>(Ui(item.gameObject, "testProgress"), "Text").transform.parent.gameObject);
			var progress = Ui(item.gameObject, "generalProgress");
			// FillProgress and Text are created under the progress object but wired to no field.
			Ui<Image>(progress, "FillProgress");
			Ui<Text>(progress, "Text");
			Set(item, "generalProgress", progress);
			Set(panel, "missionItem", item);
			Set(panel, "noneVipTagGroup", MissionTags(screen, "noneVipTagGroup", "WorldGroup", "NormalGroup"));
			// The VIP group gets three tags (World, Normal, Xpt), and the non-VIP group gets two.
			Set(panel, "vipTagGroup", MissionTags(screen, "vipTagGroup", "WorldGroup", "NormalGroup", "XptGroup"));
			var loading = Ui<MissionLoadingUI>(screen, "missionLoadingUi");
			Ui<Text>(Ui(loading.gameObject, "MissionLoading"), "TextPoint");
			// _missionLoading points at the loading component's own object.
			Set(loading, "_missionLoading", loading.gameObject);
			Set(panel, "missionLoadingUi", loading);
			var detail = Ui<MissionDetailPanel>(screen, "detailPanel");
			var rewards = Ui(detail.gameObject, "rewardGroup");
			foreach (var text in new[] { "txtReward", "txtFinishers", "txtRemainReward" }) Set(detail, text, Ui<Text>(rewards, text));
			Set(detail, "rewardGroup", rewards);
			// Like the message detail, this panel starts at closedScale and also starts hidden.
			detail.transform.localScale = detail.closedScale;
			detail.gameObject.SetActive(false);
			Set(panel, "detailPanel", detail);
			return screen.transform.parent.gameObject;
		}

		static GameObject MissionTags(GameObject parent, string name, params string[] tags)
		{
			var group = Ui(parent, name);
			// Each tag name becomes a child holding a MissionTag.
			foreach (var tag in tags) Ui<MissionTag>(group, tag);
			return group;
		}

		static GameObject RankingPanelPrefab()
		{
			var panel = Ui<RankingPanel>(null, "PanelRanking");
			var slide = panel.slideDownPanel = Sized(Ui<RectTransform>(panel.gameObject, "slideDownPanel"), 1080, 1920).gameObject;
			foreach (var toggle in new[] { "toggleTerritoryRank", "toggleAnswerRank", "toggleWorldSelfRank" }) Set(panel, toggle, Ui<Toggle>(slide, toggle));
			var dropDown = Ui<DropDownList>(slide, "dropDownList");
			dropDown.dropDownMenu = Sized(Ui<DropDownMenu>(dropDown.gameObject, "dropDownMenu"), 1000, 600);
			dropDown.dropDownMenu.listViewSelect = SocialList<ListViewSelect>(dropDown.dropDownMenu.gameObject, "listViewSelect");
			// The cast holds because Ui gives every object a RectTransform.
			dropDown.dropDownMenu.listViewSelect.viewPort = (RectTransform)dropDown.dropDownMenu.listViewSelect.transform;
			Set(panel, "dropDownList", dropDown);
			Set(panel, "blockControl", Sized(Ui<RectTransform>(slide, "blockControl"), 1000, 300).gameObject);
			Set(panel, "scrollContentFitter", Sized(Ui<ScrollContentFitter>(slide, "scrollContentFitter"), 1000, 1600));
			// The data manager sits on the panel's root object.
			Set(panel, "rankingManager", panel.gameObject.AddComponent<RankingDataManager>());
			return panel.gameObject;
		}

		/// The contest course's board, timer, live ranks and results (EsportActionManager).
		static void EsportObjects(GameObject ui)
		{
			var esport = Ui<EsportActionManager>(ui, "EsportActionManager");
			var panel = esport.esportPanel = Ui<PanelEsport>(esport.gameObject, "esportPanel");
			var live = Ui<PanelLiveRanking>(panel.gameObject, "PanelLiveRanking");
			// Range(1, 10) yields 1 to 10, so ten items named rank1 to rank10 are created in
			// order.
			live.rankingItems = Enumerable.Range(1, 10).Select(i => Ui<LiveRankingItem>(live.gameObject, "rank" + i)).ToList();
			esport.hintBoard = Sized(Ui<RectTransform>(esport.gameObject, "hintBoard"), 1000, 600).gameObject;
			// board sits inside hintBoard at the same 1000×600 size, and both are hidden with it.
			esport.board = Sized(Ui<RectTransform>(esport.hintBoard, "board"), 1000, 600);
			esport.hintBoard.SetActive(false);
			foreach (var hint in new[] { "esportHintTitle", "esportHintTime", "esportHintToStart", "esportHintCountDown" })
				Set(esport, hint, Ui<Text>(esport.board.gameObject, hint));
			esport.contestTime = Ui<Text>(Ui(esport.gameObject, "timer"), "contestTime");
			var result = esport.resultController = Ui<ESportResultController>(esport.gameObject, "resultController");
			result.gameObject.SetActive(false);
			foreach (var image in new[] { "resultAnimationHorn", "resultAnimationRibbon" }) Set(result, image, Ui<Image>(result.gameObject, image).gameObject);
			// As with the mission hints, each field receives the holder object, not its Button.
			foreach (var buttons in new[] { "okBtnParent", "nextBtnParent", "backBtnParent" }) Set(result, buttons, Ui<Button>(Ui(result.gameObject, buttons), "Button").transform.parent.gameObject);
			var ranking = Ui(result.gameObject, "rankingPanel");
			Set(result, "rankingPanel", ranking);
			// Three places, top1 to top3, are created, each with TeamName and Score texts, and the
			// field receives them as a list.
			Set(result, "topThreeRank", Enumerable.Range(1, 3).Select(i =>
			{
				var place = Ui(ranking, "top" + i);
				Ui<Text>(place, "TeamName");
				Ui<Text>(place, "Score");
				return place;
			}).ToList());
			var others = Ui(ranking, "otherRankGroup");
			Set(result, "otherRankGroup", others);
			var scroll = Ui<ScrollerContentCaculator>(others, "scrollCalculator");
			Set(result, "scrollCalculator", scroll);
			// Ranks from 4 onward start from one rank4 object under the scroll calculator.
			Set(result, "otherRankList", new[] { Ui<ESportRankingData>(scroll.gameObject, "rank4").gameObject }.ToList());
		}
	}
}
