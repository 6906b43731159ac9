/*
 * Builds the account screens in code. RegisterAccountScenes ties each scene name, and two prefab
 * paths, to a builder. Each builder makes a root component and fills its fields with child objects
 * got by name through Child, Go and Root. Set assigns a field given by its name, and Hidden keeps
 * parts out of view until the screen shows them. The names become parts of the hierarchy paths
 * that click and type take.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace PaGamO.Player
{
	/// Sign in, sign up, account merge and user info scenes, and the settings panel of the main menu.
	public static partial class Scenes
	{
		static void RegisterAccountScenes()
		{
			SceneManager.RegisterScene(ScenesController.ScenesSignIn, Account.SignInScene);
			SceneManager.RegisterScene(ScenesController.ScenesSignUp, Account.SignUpScene);
			SceneManager.RegisterScene(ScenesController.ScenesAccountMerge, Account.AccountMergeScene);
			// The update-user-info scene gets only an empty object named MainBg.
			SceneManager.RegisterScene(ScenesController.ScenesUpdateUserInfo, () => new GameObject("MainBg"));
			Resources.RegisterPrefab("Prefabs/UpdateUserInfo/PanelUpdateInfo", Account.UpdateUserInfoPanel);
			Resources.RegisterPrefab("Prefabs/MainMenu/SettingPanel", Account.SettingPanel);
		}

		/// The layout helpers of these scenes.
		static class Account
		{
			/// <summary>
			/// Gives one InputField per name, in the order given, so callers index by position, as
			/// SignInScene does with generalInputs[0].
			/// </summary>
			static List<InputField> Inputs(GameObject parent, params string[] names) =>
				names.Select(name => Input<InputField>(parent, name)).ToList();

			static T Input<T>(GameObject parent, string name) where T : InputField
			{
				var input = Child<T>(parent, name);
				// A name containing Password, such as inputPasswordAgain or inputOldPassword,
				// becomes a masked password field. Other names keep their content type.
				if (name.Contains("Password")) input.contentType = InputField.ContentType.Password;
				return input;
			}

			internal static void SignUpScene()
			{
				// Sign up has two forms under one root. The account form has the region choice and
				// the agreements. The phone form keeps its inputs inside row objects.
				var signUp = Root<SignUp>();
				var account = Child<AccountSignUp>(signUp.gameObject, "uiAccountSignUp");
				signUp.uiAccountSignUp = account;
				account.modalChooseRegion = RegionModal(signUp.gameObject);
				account.inputUsername = Input<ValidateInputField>(account.gameObject, "inputUsername");
				account.inputPassword = Input<PasswordValidateInputField>(account.gameObject, "inputPassword");
				account.inputPasswordAgain = Input<PasswordValidateInputField>(account.gameObject, "inputPasswordAgain");
				(account.panelTermsOfUse, account.panelPrivacyPolicy) = (Agreement(signUp.gameObject, "panelTermsOfUse"), Agreement(signUp.gameObject, "panelPrivacyPolicy"));
				var phone = Child<PhoneSignUp>(signUp.gameObject, "uiPhoneSignUp");
				signUp.uiPhoneSignUp = phone;
				// The phone inputs and the send-code button are children of row objects, which the
				// form also keeps.
				phone.rowPhoneNumber = Go(phone.gameObject, "rowPhoneNumber");
				phone.inputPhoneNumber = Input<ValidateInputField>(phone.rowPhoneNumber, "inputPhoneNumber");
				phone.btnSendVerifyCode = Child<ValderixButton>(phone.rowPhoneNumber, "btnSendVerifyCode");
				phone.rowSmsVerificationCode = Go(phone.gameObject, "rowSmsVerificationCode");
				phone.inputSmsVerifyCode = Input<ValidateInputField>(phone.rowSmsVerificationCode, "inputSmsVerifyCode");
				phone.rowPassword = Go(phone.gameObject, "rowPassword");
				phone.inputPassword = Input<PasswordValidateInputField>(phone.rowPassword, "inputPassword");
				phone.rowPasswordRepeat = Go(phone.gameObject, "rowPasswordRepeat");
				phone.inputPasswordAgain = Input<PasswordValidateInputField>(phone.rowPasswordRepeat, "inputPasswordAgain");
			}

			internal static void AccountMergeScene()
			{
				var merge = Root<AccountMerge>();
				// Both merge panels come back hidden from MergePanel.
				Set(merge, "mergeAccount", MergePanel(merge.gameObject, "mergeAccount"));
				Set(merge, "resetPassword", MergePanel(merge.gameObject, "resetPassword"));
			}

			internal static void SignInScene()
			{
				// Builds three roots: SignIn, with its open-id buttons, agreements and server
				// switch; SignInPanel, with the general and group forms; and CheatGate, with its
				// logo buttons.
				var signIn = Root<SignIn>();
				signIn.modalChooseRegion = RegionModal(signIn.gameObject);
				signIn.panelOpenId = Go(signIn.gameObject, "panelOpenId");
				signIn.btnFbLogin = Child<Button>(signIn.panelOpenId, "btnFbLogin");
				signIn.btnGoogleLogin = Child<Button>(signIn.panelOpenId, "btnGoogleLogin");
				signIn.btnOidcLogin = Child<Button>(signIn.panelOpenId, "btnOidcLogin");
				signIn.btnAppleLogin = Child<Button>(signIn.panelOpenId, "btnAppleLogin");
				signIn.btnQQLogin = Child<Button>(signIn.panelOpenId, "btnQQLogin");
				signIn.btnWechatLogin = Child<Button>(signIn.panelOpenId, "btnWechatLogin");
				signIn.panelTermsOfUse = Agreement(signIn.gameObject, "panelTermsOfUse");
				signIn.panelPrivacyPolicy = Agreement(signIn.gameObject, "panelPrivacyPolicy");
				var server = Child<SwitchServerPanel>(signIn.gameObject, "panelSwitchServer");
				server.dropdownProtocol = Child<Dropdown>(server.gameObject, "dropdownProtocol");
				// The options come in this order, so index 0 is http and index 1 is https.
				server.dropdownProtocol.AddOptions(new List<string> { "http", "https" });
				signIn.panelSwitchServer = Hidden(server.gameObject);

				var panel = Root<SignInPanel>();
				// SignIn is built above so it can be handed to SignInPanel here.
				Set(panel, "signInData", signIn);
				var general = Go(panel.gameObject, "generalPanel");
				Set(panel, "generalPanel", general);
				var generalInputs = Inputs(general, "inputAccount", "inputPassword");
				Set(panel, "generalInputList", generalInputs);
				// The general form's account field is also SignIn's inputAccount; both components
				// share it.
				signIn.inputAccount = generalInputs[0];
				// The group form and the error message start hidden, while the general form stays
				// visible.
				var group = Hidden(Go(panel.gameObject, "groupPanel"));
				Set(panel, "groupPanel", group);
				Set(panel, "groupInputList", Inputs(group, "inputGroupId", "inputAccount", "inputPassword"));
				var error = Hidden(Go(panel.gameObject, "errorMessage"));
				Child<Text>(error, "Text");
				Set(panel, "errorMessage", error);

				var gate = Root<CheatGate>();
				gate.daltetoLogo = Go(gate.gameObject, "daltetoLogo");
				(gate.btnP, gate.btnA1, gate.btnA2, gate.btnO) = (Child<Button>(gate.daltetoLogo, "btnP"), Child<Button>(gate.daltetoLogo, "btnA1"),
					Child<Button>(gate.daltetoLogo, "btnA2"), Child<Button>(gate.daltetoLogo, "btnO"));
			}

			/// Terms of use / privacy policy: the text and its close button sit in content, shown on demand.
			static AgreementPanel Agreement(GameObject parent, string name)
			{
				var panel = Child<AgreementPanel>(parent, name);
				// content starts hidden, so opening an agreement means showing it.
				panel.content = Hidden(Go(panel.gameObject, "content"));
				panel.contentParent = Child<ScrollerContentCaculator>(panel.content, "contentParent");
				panel.contentParent.gameObject.AddComponent<RectTransform>();
				// The text is SignIn/ plus the name without its first five letters.
				// panelTermsOfUse gives SignIn/TermsOfUse and panelPrivacyPolicy gives
				// SignIn/PrivacyPolicy. A name shorter than five letters throws.
				Child<Text>(panel.contentParent.gameObject, "Text").text = "SignIn/" + name.Substring(5);
				panel.btnCloseAgreement = Child<Button>(panel.content, "btnCloseAgreement");
				return panel;
			}

			static AccountMergeData MergePanel(GameObject parent, string name)
			{
				var data = Child<AccountMergeData>(parent, name);
				data.inputField1 = Child<InputField>(data.gameObject, "inputField1");
				data.inputField2 = Child<InputField>(data.gameObject, "inputField2");
				// The second field is always masked; the first is masked only in resetPassword and
				// stays plain in mergeAccount.
				data.inputField2.contentType = InputField.ContentType.Password;
				if (name == "resetPassword") data.inputField1.contentType = InputField.ContentType.Password;
				Hidden(data.gameObject);
				return data;
			}

			/// The update-user-info form: a first page in pageGroup, and the templates of a page and of its rows.
			internal static GameObject UpdateUserInfoPanel()
			{
				var form = Root<UpdateUserInfo>();
				var pageGroup = Go(form.gameObject, "pageGroup");
				Set(form, "pageGroup", pageGroup);
				// The first page is built inside pageGroup and kept in no field. A second page,
				// made on the form itself and hidden, is what the page field holds.
				UserInfoPage(pageGroup, "page");
				Set(form, "page", Hidden(UserInfoPage(form.gameObject, "page").gameObject));
				// Each row template gets all three of an input field, a drop-down and an error
				// text, whatever its kind. It is hidden and then set on the form under its own
				// name.
				foreach (var row in new[] { "textField", "dropDownTable", "searchBar" })
				{
					var data = Child<UserInfoData>(form.gameObject, row);
					Set(data, "inputField", Child<InputField>(data.gameObject, "inputField"));
					Set(data, "dropdown", Child<Dropdown>(data.gameObject, "dropdown"));
					Set(data, "txtError", Child<Text>(data.gameObject, "txtError"));
					Set(form, row, Hidden(data.gameObject));
				}
				return form.gameObject;
			}

			static UserInfoPage UserInfoPage(GameObject parent, string name)
			{
				var page = Child<UserInfoPage>(parent, name);
				page.dataParent = Go(page.gameObject, "dataParent");
				return page;
			}

			/// Settings of the main menu: game (volume, sound, language), password and account tabs.
			internal static GameObject SettingPanel()
			{
				var setting = Root<SettingPanel>();
				var game = setting.gamePanel = Child<GameSetting>(setting.gameObject, "gamePanel");
				var password = setting.passwordPanel = Child<PasswordSetting>(setting.gameObject, "passwordPanel");
				var account = setting.accountPanel = Child<AccountSetting>(setting.gameObject, "accountPanel");
				// All three tabs point back to the same SettingPanel.
				game.setting = password.setting = account.setting = setting;
				(game.btnEn, game.btnZhTw, game.btnZhCn) = (Language(game, "btnEn", "English"), Language(game, "btnZhTw", "Chinese (Traditional)"),
					Language(game, "btnZhCn", "Chinese (Simplified)"));
				password.inputOldPassword = Input<PasswordValidateInputField>(password.gameObject, "inputOldPassword");
				password.inputPassword = Input<PasswordValidateInputField>(password.gameObject, "inputPassword");
				password.inputPasswordAgain = Input<PasswordValidateInputField>(password.gameObject, "inputPasswordAgain");
				// The region panel is kept as a Transform; its drop-down is set by name.
				account.panelSwitchRegion = Go(account.gameObject, "panelSwitchRegion").transform;
				Set(account, "dropdownController", RegionDropdown(account.panelSwitchRegion.gameObject));
				return setting.gameObject;
			}

			static GameObject Language(GameSetting game, string name, string language)
			{
				var button = Child<Button>(game.gameObject, name);
				// Each language button gets an Image and a ChangeLanguage that holds the language
				// name, and its label shows that same name. ChangeLanguage turns the name into a
				// code through LocalizationManager, so the name must be one the localization
				// knows.
				button.gameObject.AddComponent<Image>();
				button.gameObject.AddComponent<ChangeLanguage>()._Language = language;
				Child<Text>(button.gameObject, "Text").text = language;
				return button.gameObject;
			}
		}
	}
}
