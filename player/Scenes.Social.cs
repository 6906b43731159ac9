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
		const string DirtyWordList = "DirtyWords/names";

		static partial void RegisterSocial()
		{
			Resources.RegisterPrefab(ScreenPath(ScenesHexagonMap.ScreenFriend), FriendsScreen);
			Resources.RegisterPrefab(PanelFriends.PrefabPath, () => SocialSized(MapRect<FriendsFrame>(null, "FriendsFrame"), 600, 120).gameObject);
			Resources.RegisterPrefab(ScreenPath(ScenesHexagonMap.ScreenMission), MissionScreen);
			Resources.RegisterPrefab("Prefabs/Ranking/PanelRanking", RankingPanelPrefab);
			Resources.RegisterPrefab("Prefabs/Ranking/BlockRanks", () => SocialList<ListViewSimple>(null, "BlockRanks").gameObject);
			foreach (var kind in new[] { "No1", "No2", "No3", "Self", "General" })
				Resources.RegisterPrefab("Prefabs/Ranking/Rank" + kind, () => SocialSized(MapRect<RankItem>(null, "Rank" + kind), 600, 100).gameObject);
			Resources.RegisterPrefab("Prefabs/Ranking/DropDownMenuItem", () =>
			{
				var item = SocialSized(MapRect<DropDownMenuItem>(null, "DropDownMenuItem"), 600, 100);
				item.toggleButton = MapRect<ToggleButton>(item.gameObject, "toggleButton");
				return item.gameObject;
			});
		}

		static partial void MapSocial(GameObject map)
		{
			var holder = Go(map, "DirtyWords");
			var source = ScriptableObject.CreateInstance<Source>();
			source.sourceName = "names";
			source.resource = Resources.Load<TextAsset>(DirtyWordList);
			var provider = holder.AddComponent<DirtyWordProvider>();
			Set(provider, "sources", new[] { source });
			Set(holder.AddComponent<DirtyWordManager>(), "dirtyWordProvider", provider);

			var ui = map.transform.Find("GUIs/UI").gameObject;
			MessageObjects(ui);
			MapRect(ui, "CanvasRanking");
			EsportObjects(ui);
		}

		/// The message centre (UserInfo's messagePanel) and the preset-message modal (HexagonInfoPanel's sendMessagePanel).
		static void MessageObjects(GameObject ui)
		{
			var panel = MapRect<MessagePanel>(ui, "MessagePanel");
			var slide = panel.slideDownPanel = SocialSized(MapRect<RectTransform>(panel.gameObject, "slideDownPanel"), 1080, 1920).gameObject;
			var tabs = MapRect<ToggleGroup>(slide, "tabs");
			(panel.togglePublicMsg, panel.toggleGroupMsg, panel.togglePrivateMsg) = (Tab(tabs, "togglePublicMsg"), Tab(tabs, "toggleGroupMsg"), Tab(tabs, "togglePrivateMsg"));
			panel.messageItems = new[] { MapRect<MessageItem>(MapRect(slide, "messages"), "messageItem") }.ToList();
			var detail = panel.modalMsgDetail = MapRect<ModalMessageDetail>(slide, "modalMsgDetail");
			detail.transform.localScale = detail.closedScale;
			detail.textLinkTitle = (detail.txtTitle = MapRect<TextMeshProUGUI>(detail.gameObject, "txtTitle")).gameObject.AddComponent<TMP_TextLink>();
			detail.textLinkContent = (detail.txtContent = MapRect<TextMeshProUGUI>(detail.gameObject, "txtContent")).gameObject.AddComponent<TMP_TextLink>();

			var sendPanel = MapRect<SendMessagePanel>(ui, "SendMessagePanel");
			var send = sendPanel.modalSendMessage = MapRect<ModalSendMessage>(sendPanel.gameObject, "modalSendMessage");
			send.txtRemain = MapRect<Text>(send.gameObject, "txtRemain");
			send.txtRemain.text = "{[QUOTA]}";
			send.txtRemain.gameObject.AddComponent<I2.Loc.LocalizationParamsManager>();
			send.scrollerContent = MapRect<ScrollerContentCaculator>(send.gameObject, "scrollerContent");
			send.scrollPanelController = send.gameObject.AddComponent<ScrollPanelController>();
			send.scrollPanelController.scrollItems = new[] { MapRect<SendMessageItem>(send.scrollerContent.gameObject, "message").gameObject }.ToList();
		}

		static Toggle Tab(ToggleGroup tabs, string name)
		{
			var tab = MapRect<Toggle>(tabs.gameObject, name);
			tab.group = tabs;
			return tab;
		}

		static T SocialSized<T>(T c, float width, float height) where T : Component
		{
			((RectTransform)c.transform).sizeDelta = new Vector2(width, height);
			return c;
		}

		// A list whose items go under a "Content" child sized like a phone screen.
		static T SocialList<T>(GameObject parent, string name) where T : ListView
		{
			var list = SocialSized(MapRect<T>(parent, name), 1000, 1600);
			list.listview = SocialSized(MapRect<RectTransform>(list.gameObject, "Content"), 1000, 1600);
			return list;
		}

		static GameObject FriendsScreen()
		{
			var screen = Screen(null, ScenesHexagonMap.ScreenFriend).sceneObject;
			screen.SetActive(false);
			var panel = screen.AddComponent<PanelFriends>();
			panel.tabFriends = SocialSized(MapRect<PanelTabFriend>(screen, "tabFriends"), 1000, 1600);
			panel.tabFriends.listFriends = SocialSized(MapRect<ListViewLayout>(panel.tabFriends.gameObject, "listFriends"), 1000, 1200);
			panel.tabFriends.listFriends.isVertical = true;
			panel.tabFriends.listFriends.listview = panel.tabFriends.listFriends.transform;
			var add = panel.tabAddFriend = SocialSized(MapRect<PanelTabAddFriend>(screen, "tabAddFriend"), 1000, 1600);
			(add.requestPanel, add.listRequests) = FriendList(add.gameObject, "requestPanel", "listRequests");
			(add.searchPanel, add.listSearches) = FriendList(add.gameObject, "searchPanel", "listSearches");
			add.searchPanel.SetActive(false);
			return screen.transform.parent.gameObject;
		}

		static (GameObject, ListViewLayout) FriendList(GameObject tab, string panelName, string listName)
		{
			var panel = MapRect(tab, panelName);
			var list = SocialSized(MapRect<ListViewLayout>(panel, listName), 1000, 1200);
			list.isVertical = true;
			list.listview = list.transform;
			return (panel, list);
		}

		static GameObject MissionScreen()
		{
			var screen = Screen(null, ScenesHexagonMap.ScreenMission).sceneObject;
			screen.SetActive(false);
			var panel = screen.AddComponent<MissionPanel>();
			foreach (var hint in new[] { "hintWithOwl", "hintNoOwl" }) Set(panel, hint, MapRect<TextMeshProUGUI>(MapRect(screen, hint), "Text").transform.parent.gameObject);
			var items = MapRect(screen, "missionItemParent");
			Set(panel, "missionItemParent", items);
			var item = MapRect<MissionItem>(items, "missionItem");
			foreach (var frame in new[] { "frameActive", "frameNormal" }) Set(item, frame, MapRect<Button>(item.gameObject, frame).gameObject.AddComponent<Image>());
			Set(item, "testProgress", MapRect<Text>(MapRect(item.gameObject, "testProgress"), "Text").transform.parent.gameObject);
			var progress = MapRect(item.gameObject, "generalProgress");
			MapRect<Image>(progress, "FillProgress");
			MapRect<Text>(progress, "Text");
			Set(item, "generalProgress", progress);
			Set(panel, "missionItem", item);
			Set(panel, "noneVipTagGroup", MissionTags(screen, "noneVipTagGroup", "WorldGroup", "NormalGroup"));
			Set(panel, "vipTagGroup", MissionTags(screen, "vipTagGroup", "WorldGroup", "NormalGroup", "XptGroup"));
			var loading = MapRect<MissionLoadingUI>(screen, "missionLoadingUi");
			MapRect<Text>(MapRect(loading.gameObject, "MissionLoading"), "TextPoint");
			Set(loading, "_missionLoading", loading.gameObject);
			Set(panel, "missionLoadingUi", loading);
			var detail = MapRect<MissionDetailPanel>(screen, "detailPanel");
			detail.transform.localScale = detail.closedScale;
			detail.gameObject.SetActive(false);
			Set(panel, "detailPanel", detail);
			return screen.transform.parent.gameObject;
		}

		static GameObject MissionTags(GameObject parent, string name, params string[] tags)
		{
			var group = MapRect(parent, name);
			foreach (var tag in tags) MapRect<MissionTag>(group, tag);
			return group;
		}

		static GameObject RankingPanelPrefab()
		{
			var panel = MapRect<RankingPanel>(null, "PanelRanking");
			var slide = panel.slideDownPanel = SocialSized(MapRect<RectTransform>(panel.gameObject, "slideDownPanel"), 1080, 1920).gameObject;
			foreach (var toggle in new[] { "toggleTerritoryRank", "toggleAnswerRank", "toggleWorldSelfRank" }) Set(panel, toggle, MapRect<Toggle>(slide, toggle));
			var dropDown = MapRect<DropDownList>(slide, "dropDownList");
			dropDown.dropDownMenu = SocialSized(MapRect<DropDownMenu>(dropDown.gameObject, "dropDownMenu"), 1000, 600);
			dropDown.dropDownMenu.listViewSelect = SocialList<ListViewSelect>(dropDown.dropDownMenu.gameObject, "listViewSelect");
			dropDown.dropDownMenu.listViewSelect.viewPort = (RectTransform)dropDown.dropDownMenu.listViewSelect.transform;
			Set(panel, "dropDownList", dropDown);
			Set(panel, "blockControl", SocialSized(MapRect<RectTransform>(slide, "blockControl"), 1000, 300).gameObject);
			Set(panel, "scrollContentFitter", SocialSized(MapRect<ScrollContentFitter>(slide, "scrollContentFitter"), 1000, 1600));
			Set(panel, "rankingManager", panel.gameObject.AddComponent<RankingDataManager>());
			return panel.gameObject;
		}

		/// The contest course's board, timer, live ranks and results (EsportActionManager).
		static void EsportObjects(GameObject ui)
		{
			var esport = MapRect<EsportActionManager>(ui, "EsportActionManager");
			var panel = esport.esportPanel = MapRect<PanelEsport>(esport.gameObject, "esportPanel");
			var live = MapRect<PanelLiveRanking>(panel.gameObject, "PanelLiveRanking");
			live.rankingItems = Enumerable.Range(1, 10).Select(i => MapRect<LiveRankingItem>(live.gameObject, "rank" + i)).ToList();
			esport.hintBoard = SocialSized(MapRect<RectTransform>(esport.gameObject, "hintBoard"), 1000, 600).gameObject;
			esport.board = SocialSized(MapRect<RectTransform>(esport.hintBoard, "board"), 1000, 600);
			esport.hintBoard.SetActive(false);
			foreach (var hint in new[] { "esportHintTitle", "esportHintTime", "esportHintToStart", "esportHintCountDown" })
				Set(esport, hint, MapRect<Text>(esport.board.gameObject, hint));
			esport.contestTime = MapRect<Text>(MapRect(esport.gameObject, "timer"), "contestTime");
			var result = esport.resultController = MapRect<ESportResultController>(esport.gameObject, "resultController");
			result.gameObject.SetActive(false);
			foreach (var image in new[] { "resultAnimationHorn", "resultAnimationRibbon" }) Set(result, image, MapRect<Image>(result.gameObject, image).gameObject);
			foreach (var buttons in new[] { "okBtnParent", "nextBtnParent", "backBtnParent" }) Set(result, buttons, MapRect<Button>(MapRect(result.gameObject, buttons), "Button").transform.parent.gameObject);
			var ranking = MapRect(result.gameObject, "rankingPanel");
			Set(result, "rankingPanel", ranking);
			Set(result, "topThreeRank", Enumerable.Range(1, 3).Select(i =>
			{
				var place = MapRect(ranking, "top" + i);
				MapRect<Text>(place, "TeamName");
				MapRect<Text>(place, "Score");
				return place;
			}).ToList());
			var others = MapRect(ranking, "otherRankGroup");
			Set(result, "otherRankGroup", others);
			var scroll = MapRect<ScrollerContentCaculator>(others, "scrollCalculator");
			Set(result, "scrollCalculator", scroll);
			Set(result, "otherRankList", new[] { MapRect<ESportRankingData>(scroll.gameObject, "rank4").gameObject }.ToList());
		}
	}
}
