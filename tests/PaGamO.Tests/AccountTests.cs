/*
 * Drives the game through its sign-in, sign-up, account-merge, missing-info and settings screens
 * against the in-process GameServer. It clicks and types by scene-object paths, then checks screen
 * texts, saved preferences, the server's recorded "VERB /path" requests and its user records. Many
 * expected texts are localization keys as they appear on screen. Helpers build each starting
 * point, and a test can change the server's data between reaching SignIn and signing in. Tests
 * that check a second launch end the first Game's using block before NextStart builds the next one
 * on the same saved preferences.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Stubs.Server;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PaGamO.Tests
{
	/// Sign in (password, school group, OpenId), sign up (account, phone), the sign-in screen's panels and the settings.
	public class AccountTests
	{
		/// <summary>
		/// Path prefixes that the tests join with child names; Settings lies under Game.MapScreens,
		/// and Nickname builds on UserInfoForm.
		/// </summary>
		const string Panel = "SignInPanel/", Account = "SignUp/uiAccountSignUp/", Phone = "SignUp/uiPhoneSignUp/",
			Settings = Game.MapScreens + "MainMenu/SceneObject/MainMenu/settingParent/SettingPanel(Clone)/",
			UserInfoForm = "MainBg/UpdateUserInfo(Clone)/", Nickname = UserInfoForm + "pageGroup/page/dataParent/textField/";

		/// A new device at SignIn: a global build after choosing the region, or a China build (no region asked).
		static Game AtSignIn(bool china = false)
		{
			var game = new Game();
			// Setting countryIndex to 1 takes the place of choosing a region; otherwise
			// ChooseRegion answers the region prompt before SignIn.
			if (china) BuildConfig.Instance.countryIndex = 1;
			else game.ChooseRegion();
			game.ReachScene(ScenesController.ScenesSignIn);
			// Lets a few frames pass after the scene change, before the caller clicks anything on
			// it.
			FrameLoop.RunFrames(5);
			return game;
		}

		static Game AtSignUp(bool china = false)
		{
			var game = AtSignIn(china);
			game.Click("SignIn/btnSignUp");
			// The sign-up button first opens the teacher alert panel, and confirming it goes on to
			// the SignUp scene.
			game.Click("SignIn/signUpTeacherAlertPanel/btnConfirm");
			game.ReachScene(ScenesController.ScenesSignUp);
			FrameLoop.RunFrames(5);
			return game;
		}

		/// <summary>
		/// The shared ModalTip's message, or null while no such modal object exists; Shows treats
		/// null as no match.
		/// </summary>
		static string Tip => GameObject.Find("Persistent/ModalFactory/ModalTip/modalPanelObject/message")?.GetComponent<TMP_Text>().text;

		static string Text(Game game, string path) => game.Find(path).GetComponent<Text>().text;

		/// <summary>
		/// Polls with 600 as the RunUntil limit, for tips that come only after a server answer.
		/// </summary>
		static bool Shows(Game game, string tip) => game.RunUntil(() => Tip == tip, 600);

		/// Types each (field, text) pair into the fields under prefix.
		static void Fill(Game game, string prefix, params string[] fieldsAndTexts)
		{
			// Reads the arguments as (field, text) pairs, so their count must be even. For example
			// ("inputAccount", "student02") types student02 into prefix + "inputAccount".
			for (var i = 0; i < fieldsAndTexts.Length; i += 2) game.Type(prefix + fieldsAndTexts[i], fieldsAndTexts[i + 1]);
		}

		/// The app started again on the same device (its saved preferences).
		static Game NextStart()
		{
			// Captured before the new Game is built and put back after it, so the manual boot
			// reads the preferences the previous run saved.
			var prefs = Application.persistentDataPath;
			var game = new Game(boot: false);
			Application.persistentDataPath = prefs;
			// The Game is built with boot: false, so the boot is started here by hand and pointed
			// at the new game's server.
			PaGamO.Player.Boot.Start(game.Server.Url);
			game.ReachScene(ScenesController.ScenesInit);
			return game;
		}

		/// <summary>
		/// The scene name changes before the map finishes loading, so both conditions are awaited.
		/// </summary>
		static bool OnMap(Game game) => game.RunUntil(() => game.Scene == ScenesController.ScenesHexagonMap && game.MapLoaded);

		/// Signed in on the map, with the MainMenu's settings open at the given tab.
		static Game AtSettings(string tab = null)
		{
			var game = new Game();
			game.EnterMap();
			game.Click(Game.MapScreens + "MainMenu/SceneObject/MainMenu/btnSetting");
			// gamePanel is the panel shown first; a tab name is clicked under it only when one is
			// given.
			game.RunUntil(() => game.Find(Settings + "gamePanel") != null);
			FrameLoop.RunFrames(5);
			if (tab != null) game.Click(Settings + "gamePanel/" + tab);
			FrameLoop.RunFrames(5);
			return game;
		}

		/// Signs in as an account the server flags, and waits for the scene the map's checks send it to.
		static Game SignedInTo(string scene, System.Action<GameServer> flag, string account = GameServer.SeedAccount, string password = GameServer.SeedPassword)
		{
			var game = AtSignIn();
			// Runs after SignIn is reached but before signing in, so the sign-in answer already
			// carries the flag.
			flag(game.Server);
			game.SignIn(account, password);
			game.ReachScene(scene);
			FrameLoop.RunFrames(30);
			return game;
		}

		/// <summary>
		/// Adds itteacher01 with need_merge_account set and signs in as it, so the map's checks
		/// send the game to AccountMerge.
		/// </summary>
		static Game AtAccountMerge() => SignedInTo(ScenesController.ScenesAccountMerge,
			server => server.AddUser("itteacher01", "temp-pass1", characterId: 2)["need_merge_account"] = true, "itteacher01", "temp-pass1");

		/// <summary>
		/// Marks nickname as missing and offers grades "4" and "5"; the save test below finds "4"
		/// on the server without choosing a grade.
		/// </summary>
		static Game AtUpdateUserInfo() => SignedInTo(ScenesController.ScenesUpdateUserInfo,
			server => server.FindUser(GameServer.SeedAccount)["user_missing_data"] = System.Text.Json.Nodes.JsonNode.Parse("{\"nickname\":null,\"grade\":[\"4\",\"5\"]}"));

		[Fact]
		public void SignInChecksEmptyFieldsThenShowsTheServersMessage()
		{
			using var game = AtSignIn();
			game.Click(Panel + "btnGeneralLogin");
			// The empty-field check is local and asserted at once, while the wrong password needs
			// Shows because its message comes back from the server.
			Assert.Equal("SignIn/Tip/FieldEmpty", Tip);
			game.SignIn(GameServer.SeedAccount, "wrong-password");
			Assert.True(Shows(game, "Incorrect account or password"));
			Assert.Equal(ScenesController.ScenesSignIn, game.Scene);
		}

		[Fact]
		public void GroupSignInLandsOnTheMap()
		{
			using var game = AtSignIn();
			game.Click(Panel + "btnGroupLoginTab/button");
			Fill(game, Panel + "groupPanel/", "inputGroupId", "class01", "inputAccount", "student02", "inputPassword", "password2");
			game.Click(Panel + "btnGroupLogin");
			Assert.True(game.ReachScene(ScenesController.ScenesHexagonMap));
			// A successful group sign-in saves the group id in PlayerPrefs under LoginGroupId.
			Assert.Equal("class01", PlayerPrefs.GetString("LoginGroupId"));
		}

		[Fact]
		public void GroupSignInShowsEmptyFieldAndWrongGroupBesideTheForm()
		{
			using var game = AtSignIn();
			game.Click(Panel + "btnGroupLoginTab/button");
			game.Click(Panel + "btnGroupLogin");
			// Group sign-in errors appear in the panel's errorMessage text, not in a modal tip;
			// "class09" is then answered as a wrong group.
			Assert.Equal("SignIn/Tip/FieldEmpty", Text(game, Panel + "errorMessage/Text"));
			Fill(game, Panel + "groupPanel/", "inputGroupId", "class09", "inputAccount", "student02", "inputPassword", "password2");
			game.Click(Panel + "btnGroupLogin");
			Assert.True(game.RunUntil(() => Text(game, Panel + "errorMessage/Text") == "Global/Login/ErrorMessage/IncorrectGroupID"));
		}

		[Fact]
		public void FacebookSignsInThroughThePlugInAndAgainByItselfOnTheNextStart()
		{
			using (var game = AtSignIn())
			{
				game.Click("SignIn/panelOpenId/btnFbLogin");
				Assert.True(game.ReachScene(ScenesController.ScenesHexagonMap), game.Screen);
				// The request path carries a token built from the device's user id, and the server
				// stores the open_id on the user it adds last.
				Assert.Contains(game.Server.Requests, r => r.StartsWith("POST /api/open_id/facebook/facebook-access-" + AndroidDevice.UserId));
				Assert.Equal("facebook:" + AndroidDevice.UserId, (string)game.Server.Users.Last()["open_id"]);
			}
			// No click happens on the second launch: the saved preferences alone lead to another
			// OpenId request and the map.
			using var second = NextStart();
			Assert.True(second.ReachScene(ScenesController.ScenesHexagonMap), second.Screen);
			Assert.Contains(second.Server.Requests, r => r.StartsWith("POST /api/open_id/facebook/"));
		}

		[Fact]
		public void GoogleSignsInWithTheIdTokenOfThePhonesUser()
		{
			using var game = AtSignIn();
			game.Click("SignIn/panelOpenId/btnGoogleLogin");
			// Accepts the confirm modal shown before this sign-in; this route ends at
			// CharacterSelect rather than at the map.
			game.Answer("ModalConfirm");
			Assert.True(game.ReachScene(ScenesController.ScenesCharacterSelect), game.Screen);
			Assert.Contains("POST /api/open_id/google", game.Server.Requests);
			Assert.Equal("google:google-id-" + AndroidDevice.UserId, (string)game.Server.Users.Last()["open_id"]);
		}

		[Fact]
		public void QQWithoutItsAppGivesTheNotInstalledTip()
		{
			using var game = AtSignIn(china: true);
			game.Click("SignIn/panelOpenId/btnQQLogin");
			Assert.True(Shows(game, "Global/Login/QQNotInstalled"));
			// The missing-app tip comes before any request, so no /api/open_id/ path is recorded.
			Assert.DoesNotContain(game.Server.Requests, r => r.Contains("/api/open_id/"));
		}

		[Fact]
		public void TermsOfUseOpenAndCloseAndTeachersAreSentToTheWeb()
		{
			using var game = AtSignIn();
			var content = game.Find("SignIn/panelTermsOfUse").transform.Find("content").gameObject;
			game.Click("SignIn/btnShowTermsOfUse");
			// The terms panel stays in the scene, and its "content" child is switched on and off.
			Assert.True(content.activeSelf);
			game.Click("SignIn/panelTermsOfUse/content/btnCloseAgreement");
			Assert.False(content.activeSelf);
			game.Click("SignIn/btnSignUp");
			Assert.Equal("SignUp/TeacherAlertClick", Text(game, "SignIn/signUpTeacherAlertPanel/textAlert"));
			game.Click("SignIn/signUpTeacherAlertPanel/btnToWeb");
			// The web button opens ServerDef.Host and removes the alert panel.
			Assert.Equal(ServerDef.Host, Application.LastOpenedUrl);
			Assert.Null(game.Find("SignIn/signUpTeacherAlertPanel"));
		}

		[Fact]
		public void NewAccountSignsUpAndLandsOnTheMap()
		{
			using var game = AtSignUp();
			Fill(game, Account, "inputUsername", "newplayer01", "inputPassword", "secret-pw1", "inputPasswordAgain", "secret-pw1");
			// The sign-up button becomes enabled only once the form passes its checks, including
			// the server's name check, so the test waits for it.
			game.RunUntil(() => game.Find(Account + "btnSignUp").GetComponent<Button>().enabled);
			game.Click(Account + "btnSignUp");
			Assert.True(game.ReachScene(ScenesController.ScenesHexagonMap));
			Assert.NotNull(game.Server.FindUser("newplayer01"));
			Assert.Equal("newplayer01", UserManager.Instance.currentUser.account);
		}

		[Fact]
		public void SignUpChecksNameAvailabilityPasswordAndConfirm()
		{
			using var game = AtSignUp();
			// The validation text shown under a given input of the account form.
			string Error(string input) => Text(game, Account + input + "/txtValidateErrorMsg");
			game.Type(Account + "inputUsername", "short");
			Assert.Equal("SignUp/Tip/Username8To256", Error("inputUsername"));
			game.Type(Account + "inputUsername", "not-letters");
			Assert.Equal("SignUp/Tip/UsernameAZ09", Error("inputUsername"));
			game.Type(Account + "inputUsername", GameServer.SeedAccount);
			// Length and character checks answer at once, but a taken name needs a server round
			// trip.
			Assert.True(game.RunUntil(() => Error("inputUsername") == "SignIn/Tip/AccountTaken"));
			game.Type(Account + "inputPassword", "short");
			Assert.Equal("SimsPl/Tit/Qxk1Tm582", Error("inputPassword"));
			Fill(game, Account, "inputPassword", "secret-pw1", "inputPasswordAgain", "secret-pw2");
			// A mismatch is reported on the confirm field.
			Assert.Equal("SignUp/Tip/PwdNotEqual", Error("inputPasswordAgain"));
			game.Click(Account + "btnSignUp");
			// Gives the click 30 frames to send a request if it were going to; none may reach
			// /api/sign_up.
			FrameLoop.RunFrames(30);
			Assert.DoesNotContain(game.Server.Requests, r => r.EndsWith("/api/sign_up"));
		}

		[Fact]
		public void PhoneSignUpSendsTheCodeWaitsToResendThenSetsThePassword()
		{
			using var game = AtSignUp(china: true);
			const string number = "13912345678", send = Phone + "rowPhoneNumber/btnSendVerifyCode/button";
			// Counts the send_sms requests recorded so far.
			int Sent() => game.Server.Requests.Count(r => r.EndsWith("/send_sms"));
			game.Type(Phone + "rowPhoneNumber/inputPhoneNumber", number);
			// Waits for the typed number's check_occupied request before the code is sent.
			game.RunUntil(() => game.Server.Requests.Any(r => r.EndsWith("/check_occupied")));
			game.Click(send);
			game.RunUntil(() => Sent() == 1);
			// A second click during the wait is ignored: the button text returns within the 4000
			// limit, and the count stays 1.
			game.Click(send);
			Assert.True(game.RunUntil(() => Text(game, send + "/Text") == "SignUp/WithPhone/GetSmsVerification", 4000));
			Assert.Equal(1, Sent());
			// "123456" is the code accepted here; the rejection test uses "654321".
			game.Type(Phone + "rowSmsVerificationCode/inputSmsVerifyCode", "123456");
			game.RunUntil(() => game.Find(Phone + "btnToSetPassword") != null);
			game.Click(Phone + "btnToSetPassword");
			game.RunUntil(() => game.Find(Phone + "rowPassword/inputPassword") != null);
			Fill(game, Phone, "rowPassword/inputPassword", "phone-pw1", "rowPasswordRepeat/inputPasswordAgain", "phone-pw1");
			game.Click(Phone + "btnSignUpWithPhone/button");
			Assert.True(game.ReachScene(ScenesController.ScenesHexagonMap));
			// The phone number becomes the saved account.
			Assert.Equal(number, PreferenceManager.Account);
		}

		[Fact]
		public void PhoneSignUpRejectsAShortNumberAndAWrongCode()
		{
			using var game = AtSignUp(china: true);
			game.Type(Phone + "rowPhoneNumber/inputPhoneNumber", "12345");
			Assert.True(game.RunUntil(() => Text(game, Phone + "rowPhoneNumber/inputPhoneNumber/txtValidateErrorMsg") == "SignUp/Tip/ChinaPhoneLength"));
			Fill(game, Phone, "rowPhoneNumber/inputPhoneNumber", "13912345678", "rowSmsVerificationCode/inputSmsVerifyCode", "654321");
			game.RunUntil(() => game.Find(Phone + "btnToSetPassword") != null);
			game.Click(Phone + "btnToSetPassword");
			Assert.True(Shows(game, "SignUp/Tip/IncorrectVerifyCode"));
			// After a wrong code the password row is never shown.
			Assert.Null(game.Find(Phone + "rowPassword"));
		}

		[Fact]
		public void SwitchServerPointsTheGameAtAnotherServer()
		{
			using var game = AtSignIn();
			using var other = GameServer.Start();
			game.Click("SignIn/btnSwitchServer");
			game.Type("SignIn/panelSwitchServer/inputHostUrl", other.Url.Substring("http://".Length));
			game.Click("SignIn/panelSwitchServer/btnConfirm");
			FrameLoop.RunFrames(5);
			game.SignIn();
			Assert.True(game.ReachScene(ScenesController.ScenesHexagonMap));
			Assert.Contains("POST /api/sign_in", other.Requests);
		}

		[Fact]
		public void SwitchServerRejectsABadUrlAndOpensInProductionOnlyForTestersPastTheCheatGate()
		{
			using var game = AtSignIn();
			game.Click("SignIn/btnSwitchServer");
			game.Type("SignIn/panelSwitchServer/inputHostUrl", "not a host");
			game.Click("SignIn/panelSwitchServer/btnConfirm");
			// An unparsable host is refused at once with a local tip.
			Assert.Equal("Not valid url", Tip);

			game.Click("SignIn/panelSwitchServer/btnCancel");
			// With environmentIndex 2 and this account typed, the switch button opens nothing
			// until the four CheatGate logo letters are clicked in this order.
			BuildConfig.Instance.environmentIndex = 2;
			game.Type(Panel + "generalPanel/inputAccount", GameServer.SeedAccount);
			game.Click("SignIn/btnSwitchServer");
			Assert.Null(game.Find("SignIn/panelSwitchServer"));
			foreach (var letter in new[] { "btnP", "btnA1", "btnA2", "btnO" }) game.Click("CheatGate/daltetoLogo/" + letter);
			game.Click("SignIn/btnSwitchServer");
			Assert.NotNull(game.Find("SignIn/panelSwitchServer"));
		}

		[Fact]
		public void AccountSettingCopiesTheIdThenSignsOutForGood()
		{
			using (var game = AtSettings("btnAccountTab"))
			{
				// The user's unique_id from the server is both shown and copied to the system
				// clipboard.
				var id = (string)game.Server.FindUser(GameServer.SeedAccount)["unique_id"];
				Assert.Equal(id, Text(game, Settings + "accountPanel/txtUniqueId"));
				game.Click(Settings + "accountPanel/btnCopyUniqueId");
				Assert.Equal(id, GUIUtility.systemCopyBuffer);
				game.Click(Settings + "accountPanel/btnLogout");
				Assert.True(game.ReachScene(ScenesController.ScenesSignIn));
				// The sign-out request can follow the scene change, so the test waits for it.
				Assert.True(game.RunUntil(() => game.Server.Requests.Contains("POST /api/users/sign_out_for_app")));
				Assert.Null(UserManager.Instance.currentUser);
			}
			using var second = NextStart();
			Assert.True(second.ReachScene(ScenesController.ScenesSignIn));
			// After signing out, the next launch stays at SignIn and sends no sign-in request.
			Assert.DoesNotContain(second.Server.Requests, r => r.Contains("sign_in"));
		}

		[Fact]
		public void PasswordSettingChangesThePassword()
		{
			using var game = AtSettings("btnPasswordTab");
			Fill(game, Settings + "passwordPanel/", "inputOldPassword", GameServer.SeedPassword, "inputPassword", "New-Secret1", "inputPasswordAgain", "New-Secret1");
			game.Click(Settings + "passwordPanel/btnPasswordSubmit");
			Assert.True(Shows(game, "MainMenu/Setting/ChangePasswordSuccess"));
			// The server keeps the password as typed, while the saved preference holds it
			// lower-cased: "New-Secret1" becomes "new-secret1".
			Assert.Equal("New-Secret1", (string)game.Server.FindUser(GameServer.SeedAccount)["password"]);
			Assert.Equal("new-secret1", PreferenceManager.Password);
		}

		[Fact]
		public void PasswordSettingChecksTheConfirmThenShowsTheServersRefusal()
		{
			using var game = AtSettings("btnPasswordTab");
			Fill(game, Settings + "passwordPanel/", "inputOldPassword", "not-my-password", "inputPassword", "New-Secret1", "inputPasswordAgain", "New-Secret2");
			game.Click(Settings + "passwordPanel/btnPasswordSubmit");
			// The confirm mismatch is caught locally, before any request.
			Assert.Equal("SignUp/Tip/PwdNotEqual", Tip);
			game.Type(Settings + "passwordPanel/inputPasswordAgain", "New-Secret1");
			game.Click(Settings + "passwordPanel/btnPasswordSubmit");
			// The server's refusal is joined to the client's failure key by a newline, and the
			// stored password stays the seeded one.
			Assert.True(Shows(game, "MainMenu/Setting/ChangePasswordFailed\nOriginal password is incorrect"));
			Assert.Equal(GameServer.SeedPassword, (string)game.Server.FindUser(GameServer.SeedAccount)["password"]);
		}

		[Fact]
		public void GameSettingSetsVolumeSoundAndLanguage()
		{
			using var game = AtSettings();
			var setting = game.Find(Settings + "gamePanel").GetComponent<GameSetting>();
			game.Click(Settings + "gamePanel/btnSwitchSound");
			Assert.False(AudioController.Instance.EffectSoundEnable());
			setting.volumeSlider.value = 0;
			// A volume slider at 0 gives a music volume of -80.
			Assert.Equal(-80f, AudioController.Instance.GetMusicVolume());
			game.Click(Settings + "gamePanel/btnSwitchSound");
			Assert.False(AudioController.Instance.EffectSoundEnable());
			// The server has no texts of its own in Chinese and answers with English ones: a server text then shows its key.
			game.Server.Route("POST", "/api/application/translations", c => new JsonObject { ["language"] = "en", ["data"] = new JsonObject() }, auth: false);
			game.Click(Settings + "gamePanel/btnZhTw");
			Assert.True(game.RunUntil(() => I2.Loc.LocalizationManager.CurrentLanguageCode == "zh-TW"));
			Assert.Equal("missions.sign_in.title", ServerTranslationManager.Instance.T("missions.sign_in.title"));
			// The chosen language is also stored on the server user as language_setting.
			Assert.Equal("zh-TW", (string)game.Server.FindUser(GameServer.SeedAccount)["language_setting"]);
		}

		[Fact]
		public void AccountSettingSwitchesRegionToItsCourseAndReloadsTheMap()
		{
			using var game = AtSettings("btnAccountTab");
			const string menu = Settings + "accountPanel/panelSwitchRegion/dropdownController/menu/";
			game.Click(menu + "toggleGroup/Taiwan");
			game.Click(menu + "btnConfirm");
			Assert.Equal("Taiwan", PreferenceManager.Region);
			// Switching region signs in a second time and reloads the map, and a switch_course
			// request goes out.
			Assert.True(game.RunUntil(() => game.Server.Requests.Count(r => r == "POST /api/sign_in") == 2 && game.MapLoaded));
			Assert.Contains(game.Server.Requests, r => r.StartsWith("POST /api/courses/switch_course/"));
		}

		[Fact]
		public void AccountMergeLinksTheOldAccountAndSignsInWithIt()
		{
			using var game = AtAccountMerge();
			// The merge first asks, in ModalConfirm, whether to link an existing account; its
			// positive button opens the merge form.
			Assert.Equal("AccountMerge/Tip/LinkExistedAccount", GameObject.Find("Persistent/ModalFactory/ModalConfirm/modalPanelObject/message").GetComponent<TMP_Text>().text);
			game.Click("Persistent/ModalFactory/ModalConfirm/modalPanelObject/btnPositive");
			Fill(game, "AccountMerge/mergeAccount/", "inputField1", GameServer.SeedAccount, "inputField2", GameServer.SeedPassword);
			game.Click("AccountMerge/mergeAccount/btnPositive");
			Assert.True(Shows(game, "AccountMerge/Tip/MergeSuccess"));
			game.Click("Persistent/ModalFactory/ModalTip/modalPanelObject/btnPositive");
			Assert.True(OnMap(game));
			// After the merge, the session belongs to the seeded account rather than itteacher01.
			Assert.Equal(GameServer.SeedAccount, UserManager.Instance.currentUser.account);
		}

		[Fact]
		public void AccountMergeRefusesAWrongPasswordThenActivatesTheAccountWithANewOne()
		{
			using var game = AtAccountMerge();
			game.Click("Persistent/ModalFactory/ModalConfirm/modalPanelObject/btnPositive");
			Fill(game, "AccountMerge/mergeAccount/", "inputField1", GameServer.SeedAccount, "inputField2", "wrong-password");
			game.Click("AccountMerge/mergeAccount/btnPositive");
			// A wrong password shows CantMerge, and the negative button leads to resetPassword,
			// which keeps itteacher01 with a new password.
			Assert.True(game.RunUntil(() => game.Modal("ModalMessage") == "AccountMerge/Error/CantMerge"));
			game.Click("AccountMerge/mergeAccount/btnNegative");
			Fill(game, "AccountMerge/resetPassword/", "inputField1", "My-Own-Pass1", "inputField2", "My-Own-Pass1");
			game.Click("AccountMerge/resetPassword/btnPositive");
			Assert.True(Shows(game, "MainMenu/Setting/ChangePasswordSuccess"));
			game.Click("Persistent/ModalFactory/ModalTip/modalPanelObject/btnPositive");
			Assert.True(OnMap(game));
			Assert.Equal("itteacher01", UserManager.Instance.currentUser.account);
			// The saved password is lower-cased, as in the password-settings test.
			Assert.Equal("my-own-pass1", PreferenceManager.Password);
		}

		[Fact]
		public void UpdateUserInfoSavesTheMissingFieldsAndEntersTheMap()
		{
			using var game = AtUpdateUserInfo();
			game.Type(Nickname + "inputField", "Starry");
			game.Click(UserInfoForm + "submitBtnGroup/useButton");
			Assert.True(OnMap(game));
			Assert.Equal("Starry", UserManager.Instance.currentUser.nickname);
			// The saved grade is the first one offered, "4".
			Assert.Equal("4", (string)game.Server.FindUser(GameServer.SeedAccount)["grade"]);
		}

		[Fact]
		public void UpdateUserInfoMarksAnEmptyFieldAsRequired()
		{
			using var game = AtUpdateUserInfo();
			game.Click(UserInfoForm + "submitBtnGroup/useButton");
			FrameLoop.RunFrames(30);
			Assert.Equal("UpdateUserInfo/Error/Required", Text(game, Nickname + "txtError"));
			// An empty nickname stops the form locally, so no basic_info request is sent.
			Assert.DoesNotContain(game.Server.Requests, r => r.Contains("basic_info"));
		}
	}
}
