using System;
using System.Linq;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace PaGamO.Player
{
	/// The map scene (HexagonMap): the 3-D map and its camera, the managers, the map's UI under GUIs/UI, and the screens'
	/// prefabs (MainMenu, CourseLobby; the map screen itself is a scene object). Other areas add theirs through MapX;
	/// what they have not laid out stays a blank object, as in scene data.
	public static partial class Scenes
	{
		const string HexagonPrefab = "Prefabs/Map/Hexagon", LandPrefab = "Prefabs/Map/Land", FlagPrefab = "Prefabs/Map/LandFlag", OceanPrefab = "Prefabs/Map/Ocean",
			AttackPrefab = "Prefabs/Map/Attack", PointerPrefab = "Prefabs/Map/SelectPointer";

		// The daily-rewards modal lives in the MainMenu screen (DailyRewardsManager finds it there); the items area may lay it out.
		static partial void MainMenuItems(GameObject sceneObject);

		static void RegisterMapScenes()
		{
			SceneManager.RegisterScene(ScenesController.ScenesHexagonMap, () =>
			{
				var manager = Root<MapSceneManager>();
				var map = manager.gameObject;
				var ui = Ui(Go(map, "GUIs"), "UI");
				ui.AddComponent<Canvas>();
				ui.AddComponent<CanvasScaler>();
				var mapScreen = Screen(Ui(ui, "Scenes"), ScenesHexagonMap.ScreenMap).sceneObject;
				MapBattle(map);
				MapItems(map);
				MapSocial(map);
				MapContent(map);
				MapPet(map);
				Set(manager, "mapRenderer", World(map));
				Set(manager, "missionNotificationController", Notices(ui));
				MapUi(map, ui, mapScreen);
				Ui<TutorialManager>(ui, "TutorialManager").tutorialsContainer = Ui(ui, "Tutorials");
				Ui<FunctionTipManager>(ui, "FunctionTipManager");
				Ui<HighlightManager>(ui, "HighlightManager");
				foreach (var type in new[] { typeof(HexagonManager), typeof(HexagonSelectManager), typeof(MapManager),
					typeof(Canvas3DManager), typeof(EsportActionManager), typeof(PartnerManager) })
				{
					Ensure(map, type);
				}
			});
			// The map screen is a scene object (ScenesHexagonMap falls back to it when no prefab is at its path).
			Resources.RegisterPrefab(ScreenPath(ScenesHexagonMap.ScreenMap), () => null);
			Resources.RegisterPrefab(ScreenPath(ScenesHexagonMap.ScreenMainMenu), MainMenuScreen);
			Resources.RegisterPrefab(ScreenPath(ScenesHexagonMap.ScreenCourseLobby), CourseLobbyScreen);
			Resources.RegisterPrefab("Prefabs/CourseLobby/CourseItem", () =>
			{
				var item = Sized(Ui<CourseItem>(null, "CourseItem"), 300, 300);
				item.btnCourse = Child<Button>(item.gameObject, "btnCourse");
				return item.gameObject;
			});
			Resources.RegisterPrefab("Prefabs/CourseLobby/CourseListItem", () => Sized(Ui<CourseListItem>(null, "CourseListItem"), 1000, 200).gameObject);
			SceneManager.RegisterScene(ScenesController.ScenesCharacterSelect, CharacterSelectScene);
			Resources.RegisterPrefab("Prefabs/CharacterSelect/PanelCharacterV2", () =>
			{
				var panel = Ui<CharacterPanel>(null, "PanelCharacterV2");
				panel.rearObjParent = Ui(panel.gameObject, "rearObjParent");
				// The large picture of each character (by key), and the general one for others.
				foreach (var key in new[] { "antelope", "cat", "cheetah", "eagle", "lizard", "wolf", "LargeCharacter" }) Child<Image>(panel.rearObjParent, key);
				return panel.gameObject;
			});
			SceneManager.RegisterScene(ScenesController.ScenesNewCharacterSelect, () => Ui(null, "UI").AddComponent<Canvas>());
			Resources.RegisterPrefab("Prefabs/NewCharacterSelect/CharacterPanel", NewCharacterPanel);
			// The first-login tutorials (the attack one first, then the main menu's): steps of the narrator's words whose events call
			// the tutorial's own step methods; and the tips.
			Resources.RegisterPrefab(TutorialTips + "TutorialAttack", AttackTutorial);
			Resources.RegisterPrefab(TutorialTips + "TutorialMainMenu", () =>
			{
				var tutorial = Tutorial<TutorialMainMenu>(1);
				Step(tutorial, "MainMenu", GoButton).afterStepActions = Calls(tutorial.LogTutorialMainMenuFinished);
				return tutorial.gameObject;
			});
			foreach (var tip in new[] { "ClickHead", "ZoomPinch", "ClickMission", "HpBar", "ExpBar" })
				Resources.RegisterPrefab(TutorialTips + "FunctionTipMap" + tip, () => Ui<FunctionTip>(null, "FunctionTipMap" + tip).gameObject);
			Resources.RegisterPrefab(HexagonPrefab, () => new GameObject("Hexagon").AddComponent<Hexagon>().gameObject);
			Resources.RegisterPrefab(LandPrefab, () => new GameObject("Land"));
			Resources.RegisterPrefab(FlagPrefab, () => new GameObject("LandFlag").AddComponent<BannerFlag>().gameObject);
			Resources.RegisterPrefab(OceanPrefab, () => new GameObject("Ocean").AddComponent<OceanGrid>().gameObject);
			Resources.RegisterPrefab(AttackPrefab, () => new GameObject("Attack").AddComponent<AttackEffect>().gameObject);
			Resources.RegisterPrefab(PointerPrefab, () =>
			{
				var pointer = new GameObject("SelectPointer").AddComponent<SelectPointer>();
				pointer.characterImagePlane = Child<SpriteRenderer>(pointer.gameObject, "characterImagePlane").gameObject;
				return pointer.gameObject;
			});
		}

		/// The 3-D map: camera, hexagons, ocean, pointer and effects; the returned root is what the map screen shows and hides.
		static GameObject World(GameObject map)
		{
			var world = Go(map, "Map3D");
			var camera = Child<CameraView>(world, "CameraView");
			var mapCamera = Child<Camera>(camera.gameObject, "MapCamera");
			mapCamera.tag = "MainCamera";
			Set(camera, "mapCamera", mapCamera);
			Child<CameraDrag>(camera.gameObject, "CameraDrag");
			Child<CameraEdge>(camera.gameObject, "CameraEdge").enabled = false;
			Child<CameraRotate>(camera.gameObject, "CameraRotate");
			var renderer = Child<MapRenderer>(world, "MapRenderer");
			var land = Resources.Load<GameObject>(LandPrefab);
			renderer.defaultPrefabs = new[] { land, land };
			renderer.landFlagPrefab = Resources.Load<GameObject>(FlagPrefab);
			renderer.oceanPrefab = Resources.Load<GameObject>(OceanPrefab);
			renderer.oceanContainer = Go(world, "Ocean");
			Child<OceanManager>(world, "OceanManager");
			var factory = Child<HexagonFactory>(world, "HexagonFactory");
			factory.mapContainer = Go(world, "Hexagons");
			factory.hexagonPrefab = Resources.Load<GameObject>(HexagonPrefab);
			var pointer = Child<SelectPointerRenderer>(world, "SelectPointerRenderer");
			(pointer.selectPointerContainer, pointer.selectPointerPrefab) = (Go(world, "SelectPointer"), Resources.Load<GameObject>(PointerPrefab));
			Child<HexagonEffectManager>(world, "HexagonEffectManager").attackPrefab = Resources.Load<GameObject>(AttackPrefab);
			return world;
		}

		/// Course notices (new subscriptions, unfinished first missions) shown while the map loads.
		static MissionNotificationController Notices(GameObject ui)
		{
			var notices = Ui<MissionNotificationController>(ui, "MissionNotificationController");
			var panel = Ui<MissionNotificationPanel>(notices.gameObject, "MissionNotificationPanel");
			var shown = Ui(panel.gameObject, "panel");
			Set(panel, "panel", shown);
			foreach (var text in new[] { "textTitle", "textContent", "textCourse" }) Set(panel, text, Child<TextMeshProUGUI>(shown, text));
			foreach (var button in new[] { "buttonEnterCourse", "buttonEnterLater" }) Set(panel, button, Ui<CommonButton>(shown, button));
			Set(notices, "missionNotificationPanel", panel);
			return notices;
		}

		/// The map's UI: the top menu (the scene's shared HUD: its back button serves every screen) and the user panels over
		/// any screen; the user-info drawer and the land info panel on the map screen.
		static void MapUi(GameObject map, GameObject hud, GameObject ui)
		{
			var menu = Ui<MapMenu>(hud, "MapMenu");
			var bar = Ui(menu.gameObject, "menuPanel");
			menu.menuPanel = bar;
			menu.btnBack = Child<Button>(bar, "btnBack");
			menu.btnBack.gameObject.SetActive(false);
			menu.btnAvatar = Child<Button>(bar, "btnAvatar");
			menu.imgAvatar = Child<Image>(menu.btnAvatar.gameObject, "imgAvatar");
			menu.textNickname = Child<Text>(bar, "textNickname");
			menu.textMoney = Child<TextMeshProUGUI>(bar, "textMoney");
			// The floating button: a press shorter than its interval is a click, which focuses the own land.
			var backToMyLand = Ui<Image>(menu.gameObject, "btnBackToMyLand").gameObject;
			menu.btnBackToMyLand = backToMyLand.AddComponent<Button>();
			Set(backToMyLand.AddComponent<FloatingButton>(), "interval", 0.5f);
			var top = Ui(menu.gameObject, "topMenuPanel");
			top.AddComponent<VerticalLayoutGroup>();
			menu.topMenuPanel = top;
			var content = Ui(top, "Content");
			content.AddComponent<GridLayoutGroup>();
			Button Item(string name) => Child<Button>(Ui(Ui(content, name), "Frame"), "btn" + name);
			(menu.btnChooseContent, menu.btnShop, menu.btnFriends, menu.btnMission, menu.btnSignal, menu.btnForge) =
				(Item("ChooseContent"), Item("Shop"), Item("Friends"), Item("Mission"), Item("Signal"), Item("Forge"));
			menu.btnCloseMore = Child<Button>(top, "btnCloseMore");
			menu.info = Ui<UserInfo>(ui, "UserInfo");
			menu.info.messagePanel = map.GetComponentInChildren<MessagePanel>(true);
			menu.backpackPanel = map.GetComponentInChildren<BackpackPanel>(true);

			var info = Ui<HexagonInfoPanel>(ui, "HexagonInfoPanel");
			info.hintModalTrain = Ui<ModalTrainHint>(info.gameObject, "hintModalTrain");
			info.hintModalTrain.gameObject.SetActive(false);
			info.btnAttack = Highlightable(Child<Button>(info.gameObject, "BtnAttack"));
			info.teamName = Child<Text>(Ui(info.gameObject, "Team"), "teamName");
			var monsters = Ui(info.gameObject, "panelMonsters");
			info.panelMonsters = monsters;
			info.btnMonsters = Enumerable.Range(1, 3).Select(i => Child<Button>(monsters, "btnMonster" + i)).ToArray();
			info.backpackPanel = menu.backpackPanel;
			info.sendMessagePanel = map.GetComponentInChildren<SendMessagePanel>(true);

			var panels = Ui<ModalPanelFactory>(hud, "ModalPanelFactory");
			var profile = Ui<UserInfoPanel>(panels.gameObject, "UserInfoPanel");
			profile.classesPanel = Ui<ClassesPanel>(profile.gameObject, "classesPanel");
			(profile.classesPanel.panel, profile.classesPanel.scrollPanelController) = ScrollList<ClassItem>(profile.classesPanel.gameObject, "panel", "classItem");
			Set(panels, "userInfoPanel", profile);
			Set(panels, "otherUserInfoPanel", Ui<OtherUserInfoPanel>(panels.gameObject, "OtherUserInfoPanel"));
		}

		static GameObject MainMenuScreen()
		{
			var screen = Screen(null, ScenesHexagonMap.ScreenMainMenu);
			var menu = Ui<MainMenu>(screen.sceneObject, "MainMenu");
			// Each menu block plays its animation when tapped: the map's block holds the map button.
			Button Block(GameObject parent, string name) => Child<Button>(parent, name).gameObject.AddComponent<Animator>().GetComponent<Button>();
			menu.btnContent = Block(menu.gameObject, "btnContent");
			var mapBlock = Ui<MenuBlock>(menu.gameObject, "MapBlock");
			mapBlock.gameObject.AddComponent<Animator>();
			menu.btnMap = Child<Button>(mapBlock.gameObject, "btnMap");
			menu.btnShop = Block(menu.gameObject, "btnShop");
			menu.btnSetting = Block(menu.gameObject, "btnSetting");
			menu.modalHelp = HelpModal(menu.gameObject);
			MainMenuItems(screen.sceneObject);
			if (screen.GetComponentInChildren<ModalDailyRewards>(true) == null)
			{
				var rewards = Ui<ModalDailyRewards>(Ui(screen.sceneObject, "CanvasDailyReward"), "ModalDailyRewards");
				rewards.rewards = Enumerable.Range(1, 7).Select(i => Child<DailyRewardsItem>(rewards.gameObject, "Day" + i)).ToArray();
			}
			return screen.gameObject;
		}

		/// The course lobby: the hot and my course lists (10 each, "more" opens the full list), join by code, the course modal.
		static GameObject CourseLobbyScreen()
		{
			var screen = Screen(null, ScenesHexagonMap.ScreenCourseLobby);
			var lobby = Ui<CourseLobby>(screen.sceneObject, "LobbySceneObject");
			ListViewLayout List(string container, string name)
			{
				var list = Sized(Ui<ListViewLayout>(Sized(Ui<RectTransform>(lobby.gameObject, container), 1000, 300).gameObject, name), 1000, 300);
				list.listview = list.transform;
				return list;
			}
			lobby.hotCourses = List("hotContainer", "hotCourses");
			lobby.myCourses = List("mineContainer", "myCourses");
			lobby.hotContainer = (RectTransform)lobby.hotCourses.transform.parent;
			lobby.mineContainer = (RectTransform)lobby.myCourses.transform.parent;
			lobby.objCourseCode = Ui(lobby.gameObject, "objCourseCode");
			lobby.ifCourseCode = Child<InputField>(lobby.objCourseCode, "ifCourseCode");
			lobby.btnSearch = Child<Button>(lobby.objCourseCode, "btnSearch");
			var list = lobby.courseList = Ui<CourseList>(lobby.gameObject, "courseList");
			list.panel = Sized(Ui<ScrollRect>(list.gameObject, "panel"), 1000, 1600);
			list.listCourse = Ui<ListViewLayout>(list.panel.gameObject, "listCourse");
			list.listCourse.listview = list.listCourse.transform;
			list.listCourse.isVertical = true;
			var modal = lobby.courseModal = Ui<CourseModal>(lobby.gameObject, "courseModal");
			modal.bouncePanel = Ui(modal.gameObject, "bouncePanel");
			modal.txtCourseName = Child<Text>(modal.bouncePanel, "txtCourseName");
			modal.btnConfirm = Child<Button>(modal.bouncePanel, "btnConfirm");
			Child<Text>(modal.btnConfirm.gameObject, "Text");
			modal.btnCancel = Child<Button>(modal.bouncePanel, "btnCancel");
			return screen.gameObject;
		}

		/// Choose character: a swipe page per character, a top button per page, confirm.
		static void CharacterSelectScene()
		{
			var select = Ui<CharacterSelect>(null, "CharacterSelect");
			select.swipePage = Sized(Ui<SwipePage>(select.gameObject, "swipePage"), 1000, 1400);
			select.swipePage.viewport = Sized(Ui<RectTransform>(select.swipePage.gameObject, "Viewport"), 1000, 1400);
			var top = Ui(select.gameObject, "topButtons");
			select.topButtons = Enumerable.Range(0, 6).Select(i => Child<Button>(top, "top" + i)).ToArray();
			select.btnConfirm = Child<Button>(select.gameObject, "btnConfirm");
		}

		/// The new character choice: an OSA carousel of the characters with next/previous, their story and abilities, and select.
		static GameObject NewCharacterPanel()
		{
			var controller = Ui<frame8.scrollRectItemsAdapter.CharacterController.CharacterController>(null, "CharacterPanel");
			var p = controller.Parameters;
			p.content = Ui<RectTransform>(controller.gameObject, "Content");
			p.itemPrefab = Sized(Ui<RectTransform>(controller.gameObject, "item"), 400, 600);
			Child<Image>(p.itemPrefab.gameObject, "image");
			p.itemPrefab.gameObject.SetActive(false);
			p.characters = Enumerable.Range(0, 6).Select(i => new Sprite()).ToArray();
			Button Arrow(string name) => Child<Button>(Ui(controller.gameObject, name + "Frame"), name).gameObject.AddComponent<Animator>().GetComponent<Button>();
			(p.btnNext, p.btnPrevious) = (Arrow("btnNext"), Arrow("btnPrevious"));
			var info = Ui(controller.gameObject, "Info");
			(p.characterMotto, p.characterName, p.characterSkill1, p.characterSkill2, p.characterStory) =
				(Child<Text>(info, "characterMotto"), Child<Text>(info, "characterName"), Child<Text>(info, "characterSkill1"), Child<Text>(info, "characterSkill2"), Child<Text>(info, "characterStory"));
			p.characterAbility = Enumerable.Range(1, 6).Select(i => { var a = Ui(info, "ability" + i); Ui(a, "Expertise"); return a; }).ToList();
			p.selectBtnParent = Ui<CommonButton>(controller.gameObject, "selectBtnParent");
			return controller.gameObject;
		}

		const string TutorialTips = "Prefabs/TutorialTips/";

		const string NextButton = "btnNext", GoButton = "btnGo";

		/// A tutorial prefab's root; its steps are added in order (Step).
		static T Tutorial<T>(int order) where T : Tutorial
		{
			var tutorial = Ui<T>(null, typeof(T).Name);
			tutorial.sortOrder = order;
			return tutorial;
		}

		/// A tutorial step, hidden until the tutorial reaches it: the narrator, its words, its button (next, go, or none where it
		/// waits for the user), and its events, whose calls go to the tutorial's methods (stepActions: these).
		static TutorialStep Step(Tutorial tutorial, string name, string button, params UnityAction[] stepActions)
		{
			var step = Hidden(Ui<TutorialStep>(tutorial.gameObject, name));
			step.tutorial = tutorial;
			step.narrator = Child<Image>(step.gameObject, "narrator").gameObject;
			Child<Text>(step.dialog = Ui(step.gameObject, "dialog"), "Text").text = "Tutorial/" + tutorial.GetType().Name + "/" + name;
			(step.isShowNextButton, step.isShowGoButton) = (button == NextButton, button == GoButton);
			(step.beforeStepActions, step.stepActions, step.afterStepActions, step.onAbortActions) = (Calls(), Calls(stepActions), Calls(), Calls());
			return step;
		}

		/// An event's calls as scene data keeps them (persistent calls: each a target and its method).
		static UnityEvent Calls(params UnityAction[] calls)
		{
			var actions = new UnityEvent();
			foreach (var call in calls) UnityEventTools.AddPersistentListener(actions, call);
			return actions;
		}

		/// The guided attack: to the map and the own land; a tap on the land it points at; Attack; answer A of the question; the
		/// result's exit back to the map. Where the user acts, the step shows a copy of the button (by name) over the rest.
		static GameObject AttackTutorial()
		{
			var t = Tutorial<TutorialAttack>(0);
			Step(t, "Intro", NextButton).afterStepActions = Calls(t.GoToMap);
			Step(t, "MyLand", NextButton).beforeStepActions = Calls(t.FocusOnSelfTerritory);
			var select = Step(t, "SelectLand", null, t.WaitForSelectLand);
			select.isShowHighlight = false;
			select.onAbortActions = Calls(t.CancelWaitForSelectLand);
			Step(t, "Attack", null, t.WaitForClickAttackButton).highlightGameObjectCloneNames = new[] { "BtnAttack" };
			Step(t, "Answer", null, t.ShowQuestion, t.WaitForClickAnswerButton).highlightGameObjectCloneNames = new[] { "Btn_A" };
			Step(t, "Result", null, t.WaitForExitButton).highlightGameObjectCloneNames = new[] { "BtnExit" };
			var done = Step(t, "Done", GoButton);
			(done.beforeStepActions, done.afterStepActions) = (Calls(t.BackToMap), Calls(t.LogTutorialAttackFinished));
			return t.gameObject;
		}

		/// A blank object of type unless an area has laid one out.
		static void Ensure(GameObject map, Type type)
		{
			if (map.GetComponentInChildren(type, true) == null) Go(map, type.Name).AddComponent(type);
		}

		static string ScreenPath(string screen) => ScenesHexagonMap.SceneFolder + screen + "/" + screen;

		/// A screen of the map scene: its root carries SceneObject, whose sceneObject is what is shown and hidden.
		static SceneObject Screen(GameObject parent, string name)
		{
			var screen = Ui<SceneObject>(parent, name);
			screen.sceneObject = Ui(screen.gameObject, "SceneObject");
			return screen;
		}
	}
}
