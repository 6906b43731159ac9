/*
 * Drives the username sign-up form. The three validated input fields each call CheckSignUp after
 * validating, and CheckSignUp enables the sign-up button only while all three are valid. On start
 * the handlers are bound, the region modal is shown after a short delay when a region must be
 * chosen, and the button state is set once. Signing up creates the account, signs in with the same
 * credentials through the PaGamO provider, and loads the HexagonMap scene.
 */
using System;
using BestHTTP;
using UniRx.Async;
using Valderix.AnalyticsEvents;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class AccountSignUp : MonoBehaviour
{
	public ValidateInputField inputUsername;

	public PasswordValidateInputField inputPassword;

	public PasswordValidateInputField inputPasswordAgain;

	public Button btnSignUp;

	public Button btnExit;

	public ModalChooseRegion modalChooseRegion;

	public Sprite spriteEnable;

	public Sprite spriteDisable;
	public Button btnShowTermsOfUse;
	public Button btnShowPrivacyPolicy;
	public AgreementPanel panelTermsOfUse;
	public AgreementPanel panelPrivacyPolicy;
	/// <summary>
	/// BindEvent runs first so later validation results reach CheckSignUp. The 0.2-second wait
	/// delays only the region modal, and CheckSignUp then sets the button from the fields' current
	/// IsValid.
	/// </summary>
	private async void Start()
	{
		BindEvent();
		if (AppInfo.NeedChooseRegion())
		{
			await UniTask.Delay(TimeSpan.FromSeconds(0.2f));
			modalChooseRegion.Show();
		}

		CheckSignUp();
	}

	private void BindEvent()
	{
		// The username gets a synchronous format check and an asynchronous server check. Each
		// field calls CheckSignUp afterwards, so the button follows the latest result.
		inputUsername.SetValidateMethod(() => User.CheckUserName(inputUsername.text));
		inputUsername.SetValidateAsyncMethod(() => CheckUsernameExist(inputUsername.text));
		inputUsername.SetAfterValidateMethod(CheckSignUp);

		inputPassword.SetValidateMethod(() => User.CheckPassword(inputPassword.text));
		inputPassword.SetAfterValidateMethod(CheckSignUp);

		inputPasswordAgain.SetValidateMethod(() => User.CheckPasswordConfirm(inputPassword.text, inputPasswordAgain.text));
		inputPasswordAgain.SetAfterValidateMethod(CheckSignUp);

		// Toggling visibility on either password field mirrors the same state onto the other one.
		inputPassword.AddOnSeePasswordToggledListener(isOn => ToggleSeePassword(inputPasswordAgain, isOn));
		inputPasswordAgain.AddOnSeePasswordToggledListener(isOn => ToggleSeePassword(inputPassword, isOn));

		btnExit.onClick.AddListener(ScenesController.Back);
		btnShowTermsOfUse.onClick.AddListener(panelTermsOfUse.Show);
		btnShowPrivacyPolicy.onClick.AddListener(panelPrivacyPolicy.Show);
		btnSignUp.onClick.AddListener(SignUp);
	}

	private bool CheckAllInputValid()
	{
		return inputUsername.IsValid && inputPassword.IsValid && inputPasswordAgain.IsValid;
	}

	private void ValidateAllInputFields()
	{
		inputUsername.ValidateInput();
		inputPassword.ValidateInput();
		inputPasswordAgain.ValidateInput();
	}

	/// <summary>
	/// Any exception from the check request is reported as the localized 'account taken' tip,
	/// whatever its cause. A request that completes returns an empty string.
	/// </summary>
	private static async UniTask<string> CheckUsernameExist(string username)
	{
		try
		{
			var request = APIBase.SignUpCheck(username, "account");
			await RequestManager.Instance.DoQueryAsync(request, HTTPMethods.Post);
		}
		catch
		{
			return ScriptLocalization.Get("SignIn/Tip/AccountTaken");
		}

		return string.Empty;
	}

	private void CheckSignUp()
	{
		// Turns the Button component itself on or off, which stops its click handling, and swaps
		// the sprite by hand to match.
		btnSignUp.enabled = CheckAllInputValid();
		btnSignUp.image.sprite = btnSignUp.enabled ? spriteEnable : spriteDisable;
	}

	private static void ToggleSeePassword(PasswordValidateInputField otherPasswordInput, bool isOn)
	{
		otherPasswordInput.SetPasswordVisible(isOn);
	}

	private async void SignUp()
	{
		// When any field is invalid nothing is sent. Instead every field is validated again so its
		// message shows.
		if (CheckAllInputValid())
		{
			ModalFactory.Instance.ShowLoadingModal();
			
			try
			{
				await AccountProviderManager.Instance.SignUp(inputUsername.text, inputPassword.text);
				// Both first-time flags are set only after the server has accepted the sign-up.
				PreferenceManager.IsFirstLogin = true;
				PreferenceManager.IsFirstPurchase = true;
				var providerPagamo = AccountProviderManager.Instance.providerPaGamO;
				providerPagamo.SetUserInfo(inputUsername.text, inputPassword.text);
				// Signs in at once with the credentials just registered, so the success event and
				// the scene change happen only after that sign-in completes.
				await AccountProviderManager.Instance.SignIn(providerPagamo);
				AnalyticsManager.Instance.Log(SignUpEvents.SignUpSuccess(UserManager.Instance.currentUser.id));
				ScenesController.ToScenes("HexagonMap");
			}
			catch (Exception e)
			{
				string message = e.Message;
				// The server code AlreadyTaken is swapped for the localized tip, and any other
				// message is shown as it is. The loading modal is hidden first.
				if (message == "AlreadyTaken")
				{
					message = ScriptLocalization.Get("SignIn/Tip/AccountTaken");
				}
				
				ModalFactory.Instance.HideLoadingModal();
				ModalFactory.Instance.ShowTip(message, messageAlignment: TextAlignmentOptions.TopLeft);
			}
		}
		else
		{
			ValidateAllInputFields();
		}
	}
}
