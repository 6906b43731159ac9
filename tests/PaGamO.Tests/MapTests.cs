/*
 * Checks map, menu, course, character, profile, mode, tutorial and notice flows end to end. Each
 * test builds a Game, often edits a user record on the server before sign-in, then clicks and
 * types by GameObject path. It waits with RunUntil on scene names, screen names, modal messages or
 * request counts. Assertions read the text the screen shows, the singleton managers' state and the
 * server's JSON. NewPlayer, OpenLobby, OpenDrawer, OpenProfile and TutorialCourse share the set-up
 * steps. Order within each matters, because a path can only be found once the screen before it has
 * opened.
 */
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

namespace PaGamO.Tests
{
	public class MapTests
	{
		/// <summary>
		/// Menu and Map are the MainMenu and HexagonMap scene objects under Game.MapScreens. Hud is
		/// the map menu, which sits outside that scene list.
		/// </summary>
		const string Menu = Game.MapScreens + "MainMenu/SceneObject/MainMenu/", Map = Game.MapScreens + "HexagonMap/SceneObject/",
			Hud = "MapSceneManager/GUIs/UI/MapMenu/";

		[Fact]
		public void SignedInUserLandsOnMainMenuWithTheWorldTheServerSent()
		{
			using var game = new Game();
			game.EnterMap();
			Assert.Contains(Game.MapScreens + "MainMenu/SceneObject/MainMenu/MapBlock/btnMap [button]", game.Screen);
			// Once the world has loaded, the account is expected to own three hexagons under its
			// own gc id.
			Assert.Equal(3, HexagonManager.Instance.GetHexagonsByGcId(HexagonManager.Instance.SelfGcid).Count);
			// StartsWith accepts the refresh request whatever follows its path.
			Assert.Contains(game.Server.Requests, r => r.StartsWith("POST /api/map/refresh"));
		}

		[Fact]
		public void TappingALandShowsItsOwnerLevelHpAndMonsters()
		{
			using var game = new Game();
			// Appends monster 1 to student02's first land before sign-in, so the info panel should
			// show exactly one monster button.
			game.Server.FindUser("student02")["lands"][0].AsArray().Add(1);
			game.EnterMap();
			game.OpenMap();
			game.TapHexagon(5, 5);
			var panel = HexagonInfoPanel.Instance;
			Assert.True(game.RunUntil(() => panel.landOwner.text == "Student Two"), game.Screen);
			Assert.Equal("1", panel.landLevel.text);
			Assert.Equal("100 / 100", panel.hpBar.valueText.text);
			// With one monster, only the first monster button is active. The attack button shows
			// because the land belongs to another player.
			Assert.True(panel.btnMonsters[0].gameObject.activeSelf);
			Assert.False(panel.btnMonsters[1].gameObject.activeSelf);
			Assert.True(panel.btnAttack.gameObject.activeSelf);
		}

		[Fact]
		public void MapScreenGoesBackToMainMenu()
		{
			using var game = new Game();
			game.EnterMap();
			game.OpenMap();
			Assert.True(game.Click(Hud + "menuPanel/btnBack"));
			Assert.True(game.RunUntil(() => game.MapLoaded), game.Screen);
			// Going back to MainMenu leaves the map renderer inactive.
			Assert.False(MapSceneManager.Instance.MapRenderer.activeSelf);
		}

		[Fact]
		public void TheMapKeepsRefreshingAfterAMinuteOnAnotherScreen()
		{
			using var game = new Game();
			game.EnterMap();
			game.OpenMap();
			Assert.True(game.Click(Hud + "menuPanel/btnBack"));
			Assert.True(game.RunUntil(() => game.MapLoaded), game.Screen);
			// Passes 3660 frames on MainMenu before the map is opened again.
			UnityEngine.FrameLoop.RunFrames(61 * 60);
			game.OpenMap();
			int Refreshes() => game.Server.Requests.Count(r => r == "POST /api/map/refresh");
			var refreshes = Refreshes();
			// Counts only the exact refresh request before and after another 3660 frames on the
			// map. A higher count shows the refresh still runs after the earlier time away.
			UnityEngine.FrameLoop.RunFrames(61 * 60);
			Assert.True(Refreshes() > refreshes, game.Screen);
		}

		[Fact]
		public void TheMoreDrawerListsWhatTheCourseAllowsAndOpensTheShop()
		{
			using var game = new Game();
			// The course turns off friends and missions, so the drawer should leave out those
			// entries, keep Forge, and open the Shop screen.
			game.Server.FindUser("student01")["course_config"] = JsonNode.Parse("{\"enable_friend_system\":false,\"show_mission_btn\":false}");
			game.EnterMap();
			game.OpenMap();
			game.Click(Hud + "btnMore");
			const string Items = Hud + "topMenuPanel/Content/";
			Assert.True(game.RunUntil(() => game.Find(Items + "Shop/Frame/btnShop") != null), game.Screen);
			Assert.Null(game.Find(Items + "Friends/Frame/btnFriends"));
			Assert.Null(game.Find(Items + "Mission/Frame/btnMission"));
			Assert.NotNull(game.Find(Items + "Forge/Frame/btnForge"));
			game.Click(Items + "Shop/Frame/btnShop");
			Assert.True(game.RunUntil(() => ScenesController.CurrentScreenName == ScenesHexagonMap.ScreenShop && !game.Loading), game.Screen);
		}

		[Fact]
		public void TheMoreDrawerOpensAgainAfterGoingBackFromAnItem()
		{
			using var game = new Game();
			game.EnterMap();
			game.OpenMap();
			// Shows waits for a screen name with no loading modal. Open taps More, waits out the
			// drawer's bounce, taps the entry and waits for its screen.
			bool Shows(string screen) => game.RunUntil(() => ScenesController.CurrentScreenName == screen && !game.Loading);
			void Open(string item, string screen)
			{
				game.Click(Hud + "btnMore");
				FrameLoop.RunFrames(60); // the drawer's bounce
				Assert.True(game.Click(Hud + $"topMenuPanel/Content/{item}/Frame/btn{item}"), game.Screen);
				Assert.True(Shows(screen), game.Screen);
				FrameLoop.RunFrames(60);
			}
			// Mission is opened, the test goes back to the map, and then Forge is opened. This
			// checks that the drawer still works the second time.
			Open("Mission", ScenesHexagonMap.ScreenMission);
			Assert.True(game.Click(Hud + "menuPanel/btnBack"));
			Assert.True(Shows(ScenesHexagonMap.ScreenMap), game.Screen);
			Open("Forge", ScenesHexagonMap.ScreenForge);
		}

		[Fact]
		public void MainMenuTellsWhenTheCourseHidesContentChoice()
		{
			using var game = new Game();
			game.Server.FindUser("student01")["course_config"] = JsonNode.Parse("{\"show_choose_sections_btn\":false}");
			game.EnterMap();
			game.Click(Menu + "btnContent");
			// The hidden content choice only shows a FunctionNotAvailable tip, and the screen
			// stays on MainMenu.
			Assert.True(game.RunUntil(() => game.Modal() == "Course/FunctionNotAvailable"), game.Screen);
			Assert.Equal(ScenesHexagonMap.ScreenMainMenu, ScenesController.CurrentScreenName);
		}

		const string Lobby = Game.MapScreens + "CourseLobby/SceneObject/LobbySceneObject/";

		static void OpenLobby(Game game)
		{
			game.Click(Menu + "btnCourseLobby");
			// Waits for the search button, with no loading modal and no course modal up, so the
			// lobby is idle before anything is typed.
			Assert.True(game.RunUntil(() => game.Find(Lobby + "objCourseCode/btnSearch") != null && !game.Loading && game.Find(Lobby + "courseModal") == null), game.Screen);
		}

		[Fact]
		public void JoiningACourseByCodeEnrollsAndReloadsTheMapInIt()
		{
			using var game = new Game();
			game.EnterMap();
			OpenLobby(game);
			game.Type(Lobby + "objCourseCode/ifCourseCode", "TMGQOQS7");
			game.Click(Lobby + "objCourseCode/btnSearch");
			// A successful search should show the course modal named Science World.
			Assert.True(game.RunUntil(() => game.Screen.Contains("courseModal/bouncePanel/txtCourseName: Science World")), game.Screen);
			game.Click(Lobby + "courseModal/bouncePanel/btnConfirm");
			Assert.True(game.RunUntil(() => game.Modal() == "Map/UserInfo/Info/Class/ClassJoined"), game.Screen);
			game.Answer();
			// After ClassJoined is answered, course 2 should be current on both the client and the
			// server.
			Assert.True(game.RunUntil(() => CourseManager.Instance.CurrentCourse?.id == 2 && !game.Loading), game.Screen);
			Assert.Equal(2, (int)game.Server.FindUser("student01")["current_course_id"]);
		}

		[Fact]
		public void SwitchingToAnotherOfMyCoursesReloadsTheMapInIt()
		{
			using var game = new Game();
			// Gives student01 courses 1 and 2, so Science World appears under the player's own
			// courses.
			game.Server.FindUser("student01")["courses"] = new JsonArray(1, 2);
			game.EnterMap();
			OpenLobby(game);
			// Finds the course item by its shown name and clicks its own button, because the items
			// are created in code rather than found at a fixed path.
			var item = game.Find(Lobby + "mineContainer/myCourses").GetComponentsInChildren<CourseItem>().First(i => i.txtCourseName.text == "Science World");
			UnityEngine.EventSystems.UIInput.Click(item.btnCourse.gameObject);
			// Since the course is already one of the player's, the confirm button is expected to
			// read SwitchCourse.
			Assert.True(game.RunUntil(() => game.Screen.Contains("bouncePanel/btnConfirm/Text: Course/SwitchCourse")), game.Screen);
			game.Click(Lobby + "courseModal/bouncePanel/btnConfirm");
			Assert.True(game.RunUntil(() => game.Modal() == "Course/CourseSwitched"), game.Screen);
			game.Answer();
			Assert.True(game.RunUntil(() => CourseManager.Instance.CurrentCourse?.id == 2 && !game.Loading), game.Screen);
		}

		[Fact]
		public void AnEmptyOrUnknownCourseCodeIsNoSuchCourse()
		{
			using var game = new Game();
			game.EnterMap();
			OpenLobby(game);
			// An empty code and an unknown one both get NoSuchCourse. current_course_id stays at 1
			// throughout.
			foreach (var code in new[] { "", "NOPE1234" })
			{
				game.Type(Lobby + "objCourseCode/ifCourseCode", code);
				game.Click(Lobby + "objCourseCode/btnSearch");
				Assert.True(game.RunUntil(() => game.Modal() == "Course/NoSuchCourse"), game.Screen);
				game.Answer();
			}
			Assert.Equal(1, (int)game.Server.FindUser("student01")["current_course_id"]);
		}

		// A new player (no character yet) signs in: the map's load sends them to choose one.
		static Game NewPlayer(string scene, string courseConfig = null)
		{
			var game = new Game();
			// AddUser creates the account. When courseConfig is given, its JSON replaces
			// course_config before sign-in. The scene passed in is where the map's load is
			// expected to send this player.
			var user = game.Server.AddUser("newbie01", "password1");
			if (courseConfig != null) user["course_config"] = JsonNode.Parse(courseConfig);
			game.ChooseRegion();
			game.RunUntil(() => game.Find("SignInPanel/generalPanel/inputAccount") != null);
			game.SignIn("newbie01", "password1");
			Assert.True(game.ReachScene(scene), game.Screen);
			return game;
		}

		/// <summary>
		/// Nullable because a new player's gc may have no character_id yet. Casting a missing node
		/// to int? gives null.
		/// </summary>
		static int? CharacterOf(Game game) => (int?)game.Server.FindUser("newbie01")["gc"]["character_id"];

		[Fact]
		public void NewPlayerChoosesACharacterByItsTopButtonAndEntersTheMap()
		{
			using var game = NewPlayer(ScenesController.ScenesCharacterSelect);
			Assert.True(game.RunUntil(() => game.Find("CharacterSelect/topButtons/2") != null && !game.Loading));
			// Top button 2 is the third character, at zero-based page index 2. The server is
			// expected to record character_id 3, one above that index.
			game.Click("CharacterSelect/topButtons/2");
			game.RunUntil(() => game.Find("CharacterSelect").GetComponent<CharacterSelect>().swipePage.CurrentPageIndex == 2);
			game.Click("CharacterSelect/btnConfirm");
			Assert.True(game.ReachScene(ScenesController.ScenesHexagonMap) && game.RunUntil(() => game.MapLoaded), game.Screen);
			Assert.Equal(3, CharacterOf(game));
		}

		[Fact]
		public void ACharacterChosenMeanwhileStillLetsThePlayerIn()
		{
			using var game = NewPlayer(ScenesController.ScenesCharacterSelect);
			game.RunUntil(() => game.Find("CharacterSelect/topButtons/0") != null && !game.Loading);
			// The server's gc gets character 5 before Confirm, as if it had been chosen elsewhere.
			// The map still loads, and character_id remains 5 rather than the first page's
			// character.
			game.Server.FindUser("newbie01")["gc"]["character_id"] = 5;
			game.Click("CharacterSelect/btnConfirm");
			Assert.True(game.ReachScene(ScenesController.ScenesHexagonMap) && game.RunUntil(() => game.MapLoaded), game.Screen);
			Assert.Equal(5, CharacterOf(game));
		}

		[Fact]
		public void NewCharacterSelectScrollsToTheThirdCharacterAndChoosesIt()
		{
			// new_character_select sends the player to the new selection scene. The panel starts
			// on Sophie, and two Next taps reach Amir, the third character, whose use button is
			// expected to set character_id 3.
			using var game = NewPlayer(ScenesController.ScenesNewCharacterSelect, "{\"new_character_select\":true}");
			const string Panel = "UI/CharacterPanel(Clone)/";
			Assert.True(game.RunUntil(() => game.Screen.Contains(Panel + "Info/characterName: Sophie")), game.Screen);
			foreach (var name in new[] { "Kachina", "Amir" })
			{
				game.Click(Panel + "btnNextFrame/btnNext");
				Assert.True(game.RunUntil(() => game.Screen.Contains(Panel + "Info/characterName: " + name)), game.Screen);
			}
			game.Click(Panel + "selectBtnParent/useButton");
			Assert.True(game.ReachScene(ScenesController.ScenesHexagonMap) && game.RunUntil(() => game.MapLoaded), game.Screen);
			Assert.Equal(3, CharacterOf(game));
		}

		/// <summary>
		/// Drawer is the user-info drawer inside the map screen. Profile and JoinClass are panels
		/// under the modal panel factory.
		/// </summary>
		const string Drawer = Map + "UserInfo/", Panels = "MapSceneManager/GUIs/UI/ModalPanelFactory/", Profile = Panels + "UserInfoPanel/", JoinClass = Profile + "joinClassPanel/";

		static void OpenDrawer(Game game)
		{
			game.EnterMap();
			game.OpenMap();
			game.Click(Hud + "menuPanel/btnAvatar");
			// The drawer counts as open once MapMenu's info panel stops reporting itself hidden.
			Assert.True(game.RunUntil(() => !MapMenu.Instance.info.IsPanelHidden), game.Screen);
		}

		static UserInfoPanel OpenProfile(Game game)
		{
			OpenDrawer(game);
			game.Click(Drawer + "btnProfile");
			// The panel is reached through its join-class button. It is ready when its gc id text
			// reads Student One and no loading modal shows.
			var panel = game.Find(Profile + "btnJoinClass").GetComponentInParent<UserInfoPanel>();
			Assert.True(game.RunUntil(() => panel.txtGcId.text == "Student One" && !game.Loading), game.Screen);
			return panel;
		}

		[Fact]
		public void TheAvatarOpensTheDrawerAndTheProfileWithRanksAndClass()
		{
			using var game = new Game();
			// Putting group 1 in joined_groups gives the profile a class to show, so the class
			// name and leader can be checked.
			game.Server.FindUser("student01")["joined_groups"] = new JsonArray(1);
			var panel = OpenProfile(game);
			// The seed account's three lands are expected to rank first.
			Assert.Equal("3", panel.txtLands.text);
			Assert.Equal("1", panel.txtLandsRank.text);
			Assert.True(game.RunUntil(() => panel.txtClassName.text == "Class 5A"));
			Assert.Equal("Ms. Lee", panel.txtLeaderName.text);
		}

		static void TryJoin(Game game, string code, string seat = null)
		{
			game.Type(JoinClass + "ifClassCode", code);
			// The seat box is typed into only when a seat is given.
			if (seat != null) game.Type(JoinClass + "ifSeatNumber", seat);
			game.Click(JoinClass + "btnConfirm");
		}

		[Fact]
		public void JoiningAClassByCodeShowsItInTheProfile()
		{
			using var game = new Game();
			var panel = OpenProfile(game);
			game.Click(Profile + "btnJoinClass");
			Assert.True(game.RunUntil(() => game.Find(JoinClass + "btnConfirm") != null));
			// The code is given in lower case and is expected to join Class 5B. The profile then
			// shows it after ClassJoined is answered.
			TryJoin(game, "class5b");
			Assert.True(game.RunUntil(() => game.Modal() == "Map/UserInfo/Info/Class/ClassJoined"), game.Screen);
			game.Answer();
			Assert.True(game.RunUntil(() => panel.txtClassName.text == "Class 5B"), game.Screen);
		}

		[Fact]
		public void JoinClassTellsAnEmptyOrWrongCodeAndAWrongSeat()
		{
			using var game = new Game();
			// need_seat_number makes the seat number count, so a wrong seat gets its own tip.
			game.Server.FindUser("student01")["course_config"] = JsonNode.Parse("{\"need_seat_number\":true}");
			OpenProfile(game);
			game.Click(Profile + "btnJoinClass");
			game.RunUntil(() => game.Find(JoinClass + "btnConfirm") != null);
			// A blank code, an unknown code, and a known code with seat 99 each show their tip.
			// Only two of the three attempts reach /join_group/, and no group is joined.
			foreach (var (code, seat, tip) in new[] { ("  ", "7", "WrongClassCode"), ("NOPE", "7", "WrongClassCode"), ("CLASS5A", "99", "WrongSeatNumber") })
			{
				TryJoin(game, code, seat);
				Assert.True(game.RunUntil(() => game.Modal() == "Map/UserInfo/Info/Class/" + tip), game.Screen);
				game.Answer();
			}
			Assert.Equal(2, game.Server.Requests.Count(r => r.Contains("/join_group/")));
			Assert.Empty(game.Server.FindUser("student01")["joined_groups"].AsArray());
		}

		[Fact]
		public void JoinClassIsNotAvailableWhereTheCourseHidesClassesThoughItHasAPet()
		{
			using var game = new Game();
			// Even with a pet, show_my_classes false makes Join Class show FunctionNotAvailable,
			// and its panel never opens.
			game.Server.FindUser("student01")["course_config"] = JsonNode.Parse("{\"with_pet\":true,\"show_my_classes\":false}");
			OpenProfile(game);
			game.Click(Profile + "btnJoinClass");
			Assert.True(game.RunUntil(() => game.Modal() == "Course/FunctionNotAvailable"), game.Screen);
			Assert.Null(game.Find(JoinClass + "btnConfirm"));
		}

		[Fact]
		public void AnotherPlayersLandOpensTheirProfile()
		{
			using var game = new Game();
			game.OpenStudentTwosLand();
			// The player button on another player's land opens their profile. It should show their
			// three lands and an active message button.
			game.Click(Map + "HexagonInfoPanel/btnPlayer");
			var panel = game.Find(Panels + "OtherUserInfoPanel").GetComponent<OtherUserInfoPanel>();
			Assert.True(game.RunUntil(() => panel.txtGcId.text == "Student Two"), game.Screen);
			Assert.Equal("3", panel.txtLands.text);
			Assert.True(panel.btnMessage.gameObject.activeSelf);
		}

		[Fact]
		public void FreeRespawnGivesUpTheLandsForANewStart()
		{
			using var game = new Game();
			OpenProfile(game);
			game.Click(Profile + "btnRespawn");
			// Respawn asks first. After confirming, the map shows a hexagon at (-4, 4) and the
			// server keeps a single land.
			Assert.True(game.RunUntil(() => game.Modal("ModalConfirm") == "Map/Tips/RespawnConfirm"), game.Screen);
			game.Answer("ModalConfirm");
			Assert.True(game.RunUntil(() => HexagonManager.Instance.GetHexagon(new HexCoord(-4, 4)) != null && !game.Loading), game.Screen);
			Assert.Single(game.Server.FindUser("student01")["lands"].AsArray());
		}

		[Fact]
		public void ModeSwitchTurnsOnSaveEnergyAndHolidayMode()
		{
			using var game = new Game();
			// enable_save_energy_mode lets the save-energy switch turn on. The holiday switch asks
			// first; once confirmed, its button is gone and in_holiday_mode is true on the server.
			game.Server.FindUser("student01")["course_config"] = JsonNode.Parse("{\"enable_save_energy_mode\":true}");
			OpenDrawer(game);
			game.Click(Drawer + "btnMode");
			game.RunUntil(() => !game.Loading);
			game.Click(Drawer + "modeSwitchPanel/btnSaveEnergy");
			Assert.True(game.RunUntil(() => game.Modal("ModalMessage") == "Map/UserInfo/ModeSwitch/Hint/SaveEnergyOn"), game.Screen);
			Assert.True(AttackManager.Instance.IsSaveEnergyModeEnable());
			game.Answer("ModalMessage");
			game.Click(Drawer + "modeSwitchPanel/btnHoliday");
			Assert.True(game.RunUntil(() => game.Modal("ModalConfirm") == "Map/UserInfo/ModeSwitch/Hint/Holiday"), game.Screen);
			game.Answer("ModalConfirm");
			Assert.True(game.RunUntil(() => game.Find(Drawer + "modeSwitchPanel/btnHoliday") == null), game.Screen);
			Assert.True((bool)game.Server.FindUser("student01")["gc"]["in_holiday_mode"]);
		}

		[Fact]
		public void SaveEnergyIsNotAvailableWhereTheCourseTurnsItOff()
		{
			using var game = new Game();
			OpenDrawer(game);
			game.Click(Drawer + "btnMode");
			game.RunUntil(() => !game.Loading);
			// Without the course setting, save energy is refused with FunctionNotAvailable and
			// stays off.
			game.Click(Drawer + "modeSwitchPanel/btnSaveEnergy");
			Assert.True(game.RunUntil(() => game.Modal() == "Course/FunctionNotAvailable"), game.Screen);
			Assert.False(AttackManager.Instance.IsSaveEnergyModeEnable());
		}

		[Fact]
		public void TheBackKeyOnSignInAsksBeforeQuitting()
		{
			using var game = new Game();
			game.ChooseRegion();
			Assert.True(game.ReachScene(ScenesController.ScenesSignIn));
			// Escape on SignIn shows QuitConfirm each time. The negative answer must come first,
			// because it leaves HasQuit false, while the positive answer sets it.
			foreach (var (button, quits) in new[] { ("btnNegative", false), ("btnPositive", true) })
			{
				UnityEngine.Input.PressKey(UnityEngine.KeyCode.Escape);
				Assert.True(game.RunUntil(() => game.Modal("ModalConfirm") == "Global/QuitConfirm"), game.Screen);
				game.Answer("ModalConfirm", button);
				Assert.Equal(quits, UnityEngine.Application.HasQuit);
			}
		}

		[Fact]
		public void ANewSubscriptionNoticeTakesThePlayerIntoItsCourse()
		{
			using var game = new Game();
			// notify_info holds one newSubscriptions notice whose course is not yet joined. The
			// notice is expected to show after sign-in.
			game.Server.FindUser("student01")["notify_info"] = JsonNode.Parse("""
				[{"type":"newSubscriptions","data":{"slug":"science-pack","name":"Science Pack",
				  "course_infos":[{"course_name":"Science World","course_code":"TMGQOQS7","icon_url":"","joined":false}]}}]
				""");
			game.ChooseRegion();
			game.RunUntil(() => game.Find("SignInPanel/generalPanel/inputAccount") != null);
			game.SignIn();
			const string Notice = "MapSceneManager/GUIs/UI/MissionNotificationController/MissionNotificationPanel/";
			Assert.True(game.RunUntil(() => game.Screen.Contains(Notice + "panel/textCourse: Science World")), game.Screen);
			game.Click(Notice + "panel/buttonEnterCourse/useButton");
			// Entering the course loads the map in course 2 and empties the server's notice list.
			Assert.True(game.RunUntil(() => game.MapLoaded && CourseManager.Instance.CurrentCourse.id == 2), game.Screen);
			Assert.Empty(game.Server.FindUser("student01")["notify_info"].AsArray());
		}

		[Fact]
		public void AnIpLimitedCourseOutsideItsNetworkSendsThePlayerToTheLobby()
		{
			using var game = new Game();
			var user = game.Server.FindUser("student01");
			// is_limit_ip together with ip_allowed false makes sign-in show NotValidIP, then the
			// lobby with no current course. Going back from there asks the player to join a course
			// first.
			user["course_config"] = JsonNode.Parse("{\"is_limit_ip\":true}");
			user["ip_allowed"] = false;
			game.ChooseRegion();
			game.RunUntil(() => game.Find("SignInPanel/generalPanel/inputAccount") != null);
			game.SignIn();
			Assert.True(game.RunUntil(() => game.Modal() == "NetworkUtil/NotValidIP"), game.Screen);
			game.Answer();
			Assert.True(game.RunUntil(() => game.Find(Lobby + "objCourseCode/btnSearch") != null && !game.Loading), game.Screen);
			Assert.Null(CourseManager.Instance.CurrentCourse);
			game.Click(Hud + "menuPanel/btnBack");
			Assert.True(game.RunUntil(() => game.Modal() == "CourseLobby/JoinCourseFirst"), game.Screen);
		}

		const string Tutorials = "MapSceneManager/GUIs/UI/Tutorials/", Tips = "MapSceneManager/GUIs/UI/FunctionTipManager/";

		static Game TutorialCourse()
		{
			var game = new Game();
			// Turns tutorials on and the pet off for this course, so the tutorial and function
			// tips run.
			game.Server.FindUser("student01")["course_config"] = JsonNode.Parse("{\"enable_tutorial\":true,\"with_pet\":false}");
			return game;
		}

		[Fact]
		public void AFirstLoginGuidesAnAttackOnTheNextLandThenTheMainMenu()
		{
			using var game = TutorialCourse();
			// IsFirstLogin is set before EnterMap so the attack tutorial starts. It is expected to
			// be false once the tutorial ends.
			PreferenceManager.IsFirstLogin = true;
			game.EnterMap();
			const string Attack = Tutorials + "TutorialAttack(Clone)/", Shown = "MapSceneManager/GUIs/UI/HighlightManager/highlightLayer/container/";
			void Tap(string path)
			{
				// The wait covers buttons that exist but are not yet interactable, or are hidden
				// behind loading. A failed wait reports the path along with the screen.
				Assert.True(game.RunUntil(() => game.Find(path)?.GetComponent<UnityEngine.UI.Button>().IsInteractable() == true && !game.Loading), path + "\n" + game.Screen);
				game.Click(path);
			}
			Tap(Attack + "Intro/btnNext");
			Assert.True(game.RunUntil(() => ScenesController.CurrentScreenName == ScenesHexagonMap.ScreenMap));
			Tap(Attack + "MyLand/btnNext");
			// The pointer on the land next to the own one, which the user taps.
			Assert.True(game.RunUntil(() => game.Find("MapSceneManager/Map3D/SelectPointer/SelectPointer(Clone)") != null), game.Screen);
			game.TapHexagon(2, 0);
			Tap(Shown + "BtnAttack(Clone)");
			Assert.True(game.RunUntil(() => ScenesController.CurrentScreenName == ScenesHexagonMap.ScreenAnswerQuestion));
			// Answering A is expected to give a correct attack result before Exit is shown.
			Tap(Shown + "Btn_A(Clone)");
			Assert.True(game.RunUntil(() => AttackManager.Instance.GetAttackResult()?.correct == true));
			Tap(Shown + "BtnExit(Clone)");
			Assert.True(game.RunUntil(() => ScenesController.CurrentScreenName == ScenesHexagonMap.ScreenMap));
			Tap(Attack + "Done/btnGo");
			Tap(Tutorials + "TutorialMainMenu(Clone)/MainMenu/btnGo");
			Assert.True(game.RunUntil(() => !TutorialManager.Instance.IsDoingTutorial()));
			Assert.False(PreferenceManager.IsFirstLogin);
		}

		[Fact]
		public void TheMapsTipsShowOnceEach()
		{
			using var game = TutorialCourse();
			game.EnterMap();
			game.OpenMap();
			// Each tip shows in turn and is closed by its own button after the frames let it
			// appear.
			foreach (var tip in new[] { "FunctionTipMapClickHead", "FunctionTipMapZoomPinch" })
			{
				Assert.True(game.RunUntil(() => game.Find(Tips + tip) != null), game.Screen);
				UnityEngine.FrameLoop.RunFrames(60);
				game.Click(Tips + tip + "/btnCloseTip");
			}
			Assert.True(game.RunUntil(() => !FunctionTipManager.Instance.IsShowingFunctionTip()));
			game.Click(Hud + "menuPanel/btnBack");
			game.RunUntil(() => game.MapLoaded);
			game.OpenMap();
			// After leaving and reopening the map, no tip shows again.
			Assert.False(FunctionTipManager.Instance.IsShowingFunctionTip());
		}

		[Fact]
		public void TheMapShowsAnotherPlayersNewLandAtItsNextRefresh()
		{
			using var game = new Game();
			game.EnterMap();
			game.OpenMap();
			var refreshes = game.Server.Requests.Count(r => r.StartsWith("POST /api/map/refresh"));
			// Adds land (2, 2, 1) to student02 while the map is open. Within 4200 frames, hexagon
			// (2, 2) should belong to gc id 102, after exactly one more refresh request.
			game.Server.FindUser("student02")["lands"].AsArray().Add(new JsonArray(2, 2, 1));
			Assert.True(game.RunUntil(() => HexagonManager.Instance.GetHexagon(new HexCoord(2, 2))?.GcId == "102", 70 * 60), game.Screen);
			Assert.Equal(refreshes + 1, game.Server.Requests.Count(r => r.StartsWith("POST /api/map/refresh")));
		}

		[Fact]
		public void APlayerWithoutACourseIsAskedToChooseOneInTheLobby()
		{
			using var game = new Game();
			// An empty course list makes sign-in show SelectCourse and then the lobby, with no
			// current course.
			game.Server.FindUser("student01")["courses"] = new JsonArray();
			game.ChooseRegion();
			game.RunUntil(() => game.Find("SignInPanel/generalPanel/inputAccount") != null);
			game.SignIn();
			Assert.True(game.RunUntil(() => game.Modal("ModalMessage") == "CourseLobby/SelectCourse"), game.Screen);
			Assert.True(game.RunUntil(() => game.Find(Lobby + "objCourseCode/btnSearch") != null), game.Screen);
			Assert.Null(CourseManager.Instance.CurrentCourse);
		}
	}
}
