/*
 * Runs a two-step phone sign-up form. In the first step the phone number is checked locally and
 * then against the server, an SMS code is requested with a 60-second resend countdown on the
 * button, and the code is sent for verification. Success raises OnSetPasswordHandler and swaps the
 * rows to the password step. There the two password fields gate the sign-up button, which
 * registers with phone, code and password, signs in with the phone number and loads the HexagonMap
 * scene. The cooldown flag and remaining seconds are shared by the send handler, the one-second
 * loop and the phone-step form check.
 */
using System;
using BestHTTP;
using UniRx.Async;
using TMPro;
using Valderix.AnalyticsEvents;
using I2.Loc;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class PhoneSignUp : MonoBehaviour
{
	public delegate void OnSetPassword();

	public event OnSetPassword OnSetPasswordHandler;

	public ValidateInputField inputPhoneNumber;

	public ValidateInputField inputSmsVerifyCode;

	public PasswordValidateInputField inputPassword;

	public PasswordValidateInputField inputPasswordAgain;

	[FormerlySerializedAs("RowPhoneNumber")]
	public GameObject rowPhoneNumber;

	[FormerlySerializedAs("RowSmsVerificationCode")]
	public GameObject rowSmsVerificationCode;

	[FormerlySerializedAs("RowPassword")]
	public GameObject rowPassword;

	[FormerlySerializedAs("RowPasswordRepeat")]
	public GameObject rowPasswordRepeat;

	public ValderixButton btnSendVerifyCode;

	public ValderixButton btnSignUpWithPhone;

	public Button btnToSetPassword;

	private const int SmsResendCdSeconds = 60;

	private const int SmsVerifyCodeLength = 6;

	private bool _isInResendCoolDown;
	private float _remainSeconds;

	/// <summary>
	/// Starts at -1 so the first send raises it to 0, and only later sends are logged as resends.
	/// </summary>
	private int _resendCount = -1;

	private void Start()
	{
		BindEvent();
	}

	/// <summary>
	/// Init resets the view to the phone step; Start only binds the handlers.
	/// </summary>
	public void Init()
	{
		ShowPhoneNumberForm();
	}

	public void AddOnSetPasswordListener(OnSetPassword l)
	{
		OnSetPasswordHandler += l;
	}

	private void ShowPhoneNumberForm()
	{
		rowPhoneNumber.gameObject.SetActive(true);
		rowSmsVerificationCode.gameObject.SetActive(true);
		btnSendVerifyCode.gameObject.SetActive(true);
		// The send button starts disabled until CheckPhoneNumberForm finds the number valid.
		btnSendVerifyCode.MakeDisable();
		rowPassword.gameObject.SetActive(false);
		rowPasswordRepeat.gameObject.SetActive(false);
		btnToSetPassword.gameObject.SetActive(false);
		btnSignUpWithPhone.gameObject.SetActive(false);
	}

	private void ShowSetupPasswordForm()
	{
		// Listeners run before the rows are swapped to the password step.
		OnSetPasswordHandler?.Invoke();

		rowPhoneNumber.gameObject.SetActive(false);
		rowSmsVerificationCode.gameObject.SetActive(false);
		btnSendVerifyCode.gameObject.SetActive(false);
		btnToSetPassword.gameObject.SetActive(false);

		rowPassword.gameObject.SetActive(true);
		rowPasswordRepeat.gameObject.SetActive(true);
		btnSignUpWithPhone.gameObject.SetActive(true);
		btnSignUpWithPhone.MakeDisable();
	}

	private void BindEvent()
	{
		inputPassword.SetValidateMethod(() => User.CheckPassword(inputPassword.text), true);
		inputPassword.SetAfterValidateMethod(CheckSignUp);

		inputPasswordAgain.SetValidateMethod(() => User.CheckPasswordConfirm(inputPassword.text, inputPasswordAgain.text), true);
		inputPasswordAgain.SetAfterValidateMethod(CheckSignUp);

		// The phone field has only an async validator. Both phone-step fields call
		// CheckPhoneNumberForm after validating.
		inputPhoneNumber.SetValidateAsyncMethod(() => CheckPhoneNumberExist(inputPhoneNumber.text), true);
		inputPhoneNumber.SetAfterValidateMethod(CheckPhoneNumberForm);

		inputSmsVerifyCode.SetValidateMethod(() => CheckVerifyCodeValidation(inputSmsVerifyCode.text), true);
		inputSmsVerifyCode.SetAfterValidateMethod(CheckPhoneNumberForm);

		btnToSetPassword.onClick.AddListener(ToSetPassword);
		btnSignUpWithPhone.button.onClick.AddListener(DoSignUpWithPhoneNumber);
		btnSendVerifyCode.button.onClick.AddListener(SendSmsVerificationCode);
		
		inputPassword.AddOnSeePasswordToggledListener(isOn => ToggleSeePassword(inputPasswordAgain, isOn));
		inputPasswordAgain.AddOnSeePasswordToggledListener(isOn => ToggleSeePassword(inputPassword, isOn));
	}

	private Text GetBtnSendSmsCodeText()
	{
		return btnSendVerifyCode.button.GetComponentInChildren<Text>();
	}

	private async void SendSmsVerificationCode()
	{
		// Taps during the cooldown are ignored. The cooldown and countdown start before the
		// request, so they keep running even when sending fails, because RequestSmsVerifyCode only
		// shows a tip on error.
		if (_isInResendCoolDown) return;
		_resendCount++;
		if (_resendCount > 0)
		{
			AnalyticsManager.Instance.Log(SignUpEvents.ClickReSendSmsVerification());
		}
		_remainSeconds = SmsResendCdSeconds;
		btnSendVerifyCode.MakeDisable();
		_isInResendCoolDown = true;
		StartUpdateRemainSeconds();
		await RequestSmsVerifyCode(inputPhoneNumber.text);
	}

	private void ResendSmsCooldownTimesUp()
	{
		_isInResendCoolDown = false;
		btnSendVerifyCode.MakeEnable();
		GetBtnSendSmsCodeText().text = ScriptLocalization.Get("SignUp/WithPhone/GetSmsVerification");
	}

	private static void ToggleSeePassword(PasswordValidateInputField otherPasswordInput, bool isOn)
	{
		otherPasswordInput.SetPasswordVisible(isOn);
	}

	private void UpdateRemainSeconds()
	{
		// The post-decrement means the label uses the value from before this tick. From 60, the
		// ticks show 60 (a 60-second TimeSpan has Seconds 0, so SmsResendCdSeconds is shown), then
		// 59 down to 01. The next tick reads 0, drops to -1 and ends the cooldown.
		var ts = TimeSpan.FromSeconds(_remainSeconds--);

		if (_remainSeconds < 0)
		{
			ResendSmsCooldownTimesUp();
		}
		else
		{
			// D2 pads to two digits, so 5 seconds shows as (05).
			GetBtnSendSmsCodeText().text = string.Format(ScriptLocalization.Get("SignUp/WithPhone/ResendSmsVerification") + "({0:D2})", ts.Seconds == 0 ? SmsResendCdSeconds : ts.Seconds);
		}
	}

	/// <summary>
	/// Ticks once per second and returns on the first pass after ResendSmsCooldownTimesUp clears
	/// the flag.
	/// </summary>
	private async void StartUpdateRemainSeconds()
	{
		while(true)
		{
			if(!_isInResendCoolDown)
			{
				return;
			}

			UpdateRemainSeconds();
			await UniTask.Delay(TimeSpan.FromSeconds(1));
		}
	}

	private void CheckPhoneNumberForm()
	{
		// Send stays disabled during the cooldown even when the number is valid. The next-step
		// button appears only when both the number and the code are valid.
		if (inputPhoneNumber.IsValid && !_isInResendCoolDown)
		{
			btnSendVerifyCode.MakeEnable();
		}
		else
		{
			btnSendVerifyCode.MakeDisable();
		}

		if (inputPhoneNumber.IsValid && inputSmsVerifyCode.IsValid)
		{
			btnToSetPassword.gameObject.SetActive(true);
		}
		else
		{
			btnToSetPassword.gameObject.SetActive(false);
		}
	}

	private void CheckSignUp()
	{
		if (CheckAllInputValid())
		{
			btnSignUpWithPhone.MakeEnable();
		}
		else
		{
			btnSignUpWithPhone.MakeDisable();
		}
	}

	/// <summary>
	/// Rejects an empty or whitespace-only code and any trimmed code shorter than 6 characters;
	/// longer codes pass. For example, ' 12345 ' trims to length 5 and fails.
	/// </summary>
	private static string CheckVerifyCodeValidation(string smsVerifyCode)
	{
		return smsVerifyCode.Trim().Equals("") ? ScriptLocalization.Get("SignUp/Tip/IncorrectSmsVerifyCode") :
			smsVerifyCode.Trim().Length < SmsVerifyCodeLength ? ScriptLocalization.Get("SignUp/Tip/IncorrectSmsVerifyCode") :
			ValidateInputField.ValidString;
	}

	private bool CheckAllInputValid()
	{
		// Only the password fields are checked, because this step appears only after the server
		// has accepted the phone number and code.
		return inputPassword.IsValid && inputPasswordAgain.IsValid;
	}

	private async void ToSetPassword()
	{
		// The finally hides the loading modal whether verification succeeds, fails or throws.
		// Failure tips come from SubmitPhoneNumberAndVerificationCode.
		ModalFactory.Instance.ShowLoadingModal(ModalFactory.HasBackground.No);
		
		try
		{
			if (await SubmitPhoneNumberAndVerificationCode(inputPhoneNumber.text, inputSmsVerifyCode.text))
			{
				ShowSetupPasswordForm();
			}
		}
		finally
		{
			ModalFactory.Instance.HideLoadingModal();
		}
	}

	private async void DoSignUpWithPhoneNumber()
	{
		ModalFactory.Instance.ShowLoadingModal();
		
		try
		{
			// The phone number is passed as the username for the sign-in that follows. The success
			// event is logged only after that sign-in completes.
			await RequestManager.Instance.DoQueryAsync(APIUserPhone.SignUpWithPhoneNumber(inputPhoneNumber.text,
				inputSmsVerifyCode.text, inputPassword.text));
			PreferenceManager.IsFirstLogin = true;
			PreferenceManager.IsFirstPurchase = true;
			var providerPagamo = AccountProviderManager.Instance.providerPaGamO;
			providerPagamo.SetUserInfo(inputPhoneNumber.text, inputPassword.text);
			await AccountProviderManager.Instance.SignIn(providerPagamo);
			AnalyticsManager.Instance.Log(SignUpEvents.SignUpWithPhoneSuccess(UserManager.Instance.currentUser.id));
			ScenesController.ToScenes("HexagonMap");
		}
		catch (Exception e)
		{
			// A failure is logged and its raw exception message is shown. The finally hides the
			// loading modal on every path.
			AnalyticsManager.Instance.Log(SignUpEvents.SignUpFailed(e.Message));
			ModalFactory.Instance.ShowTip(e.Message, messageAlignment: TextAlignmentOptions.TopLeft);
		}
		finally
		{
			ModalFactory.Instance.HideLoadingModal();
		}
	}

	private async UniTask<string> CheckPhoneNumberExist(string phoneNumber)
	{
		// Checks run in order and stop at the first failure: a trimmed length under 10, then the
		// format rule, then the server. A server error message becomes a localization key under
		// SignUp/Tip/.
		if (inputPhoneNumber.text.Trim().Length < 10)
		{
			return ScriptLocalization.Get("SignUp/Tip/ChinaPhoneLength");
		}

		var checkPhoneNumberMsg = User.CheckPhoneNumberFormat(inputPhoneNumber.text);
		if (checkPhoneNumberMsg != ValidateInputField.ValidString)
		{
			return checkPhoneNumberMsg;
		}

		try
		{
			await RequestManager.Instance.DoQueryAsync(APIUserPhone.CheckNumberExists(phoneNumber));
			return ValidateInputField.ValidString;
		}
		catch (Exception e)
		{
			return ScriptLocalization.Get("SignUp/Tip/" + e.Message);
		}
	}

	/// <summary>
	/// Errors are caught and shown as a tip, so the awaiting send handler never sees them.
	/// </summary>
	private static async UniTask RequestSmsVerifyCode(string phoneNumber)
	{
		AnalyticsManager.Instance.Log(SignUpEvents.ClickSendSmsVerification());
		try
		{
			await RequestManager.Instance.DoQueryAsync(APIUserPhone.GetSmsVerifyCode(phoneNumber));
		}
		catch (Exception e)
		{
			ModalFactory.Instance.ShowTip(ScriptLocalization.Get("SignUp/Tip/" + e.Message), messageAlignment: TextAlignmentOptions.TopLeft);
		}
	}

	/// <summary>
	/// On any failure it shows the tip and returns false, which keeps the form on the phone step.
	/// </summary>
	private static async UniTask<bool> SubmitPhoneNumberAndVerificationCode(string phoneNumber, string code)
	{
		try
		{
			await RequestManager.Instance.DoQueryAsync(
				APIUserPhone.CheckSmsVerifyCodeValidation(phoneNumber, code));
			AnalyticsManager.Instance.Log(SignUpEvents.ReachSetpSetPasswordSuccess());
			return true;
		}
		catch (Exception e)
		{
			ModalFactory.Instance.ShowTip(ScriptLocalization.Get("SignUp/Tip/" + e.Message), messageAlignment: TextAlignmentOptions.TopLeft);
			return false;
		}
	}
}
