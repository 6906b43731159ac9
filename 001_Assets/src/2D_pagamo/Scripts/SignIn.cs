/*
 * Sets up the sign-in screen. Awake picks the OpenID login area by network and build: it is hidden
 * on IPv6, shows QQ and WeChat on a China build, and otherwise shows Facebook and Google, plus
 * OIDC only in the Taiwan region; the Apple button is hidden in both builds. Start fades in, binds
 * the sign-up, server-switch and agreement buttons, and shows the region modal when a region must
 * be chosen. A global provider login stores the provider in _currentProvider and, when a region
 * choice is needed, waits for OnRegionChosen before DoLogin signs in and loads the HexagonMap
 * scene.
 */
using System;
using TMPro;
using UniRx;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;


public class SignIn : MonoBehaviour
{
	public Button btnSignUp;

	public InputField inputAccount;

	public SignUpTeacherAlertPanel signUpTeacherAlertPanel;

	public GameObject panelOpenId;

	public Button btnFbLogin;

	public Button btnGoogleLogin;

	public Button btnOidcLogin;

	public Button btnAppleLogin;

	public Button btnQQLogin;

	public Button btnWechatLogin;

	public ModalChooseRegion modalChooseRegion;

	public FadeIn fadeIn;

	public string regionData;

	public Button btnSwitchServer;

	public GameObject panelSwitchServer;
	public Button btnShowTermsOfUse;
	public Button btnShowPrivacyPolicy;
	public AgreementPanel panelTermsOfUse;
	public AgreementPanel panelPrivacyPolicy;

	private AccountProvider _currentProvider;

	private void Start()
	{
		fadeIn.StartFade(fadeIn.fadeSeconds, fadeIn.isFadeIn);
		BindButtonClickEvent();
		// Sign-up is hidden in the HongKong region, both here and again after a region is picked.
		btnSignUp.gameObject.SetActive(PreferenceManager.Region != "HongKong");

		//If the flag is true, show modal to pop out the option of choosing region, otherwise, save last setting.
		if (AppInfo.NeedChooseRegion())
		{
			// Stores the chosen region and refreshes the Taiwan-only OIDC button and the
			// non-HongKong sign-up button from PreferenceManager.Region.
			SetRegionChooseCallback(region =>
			{
				SaveRegionData(region);
				btnOidcLogin.gameObject.SetActive(PreferenceManager.Region == "Taiwan");
				btnSignUp.gameObject.SetActive(PreferenceManager.Region != "HongKong");
			});
			modalChooseRegion.Show();
		}
		else
		{
			SaveRegionData(PreferenceManager.Region);
		}
		btnShowTermsOfUse.onClick.AddListener(panelTermsOfUse.Show);
		btnShowPrivacyPolicy.onClick.AddListener(panelPrivacyPolicy.Show);
	}

	private void Awake()
	{
		InitOpenIdArea();
	}

	private void OnApplicationPause(bool pauseStatus)
	{
		// The China app check runs again only on resume, and only on a China build.
		if (pauseStatus) {
			return;
		}
		if (BuildConfig.Instance.IsChinaVersion()) {
			CheckChinaOpenIdAppInstalled();
		}
	}

	private void BindButtonClickEvent()
	{
		signUpTeacherAlertPanel.ToWeb.AddListener(() => { ToWeb(); });
		// Sign-up goes through the teacher alert panel first: its Confirm opens the SignUp scene
		// and its ToWeb opens the server host.
		btnSignUp.onClick.AddListener(signUpTeacherAlertPanel.Show);
		signUpTeacherAlertPanel.Confirm.AddListener(() => ScenesController.ToScenes("SignUp").Forget());
		btnSwitchServer.onClick.AddListener(OnCheatPanelClicked);
	}

	private void InitOpenIdArea()
	{
		if (NetworkUtil.Instance.IsIpv6()) {
			panelOpenId.SetActive(false);
		} else if (BuildConfig.Instance.IsChinaVersion()) {
			InitChinaOpenId();
		} else {
			InitGlobalOpenId();
		}
	}
	
	private  void ToggleOpenIdVisible(bool isChina) {
		// OIDC needs both a non-China build and the Taiwan region; the other buttons follow the
		// build flag alone.
		btnOidcLogin.gameObject.SetActive(!isChina && PreferenceManager.Region == "Taiwan");
		btnGoogleLogin.gameObject.SetActive(!isChina);
		btnFbLogin.gameObject.SetActive(!isChina);
		
		btnQQLogin.gameObject.SetActive(isChina);
		btnWechatLogin.gameObject.SetActive(isChina);
	}

	private void InitGlobalOpenId() {
		ToggleOpenIdVisible(false);
		CheckGlobalOpenIdAppInstalled();
		BindGlobalOpenIdEvent();
	}
	
	private void InitChinaOpenId() {
		ToggleOpenIdVisible(true);
		CheckChinaOpenIdAppInstalled();
		BindChinaOpenIdEvent();
	}

	private async void CheckGlobalOpenIdAppInstalled() {
		btnAppleLogin.gameObject.SetActive(false);
	}

	private async void CheckChinaOpenIdAppInstalled() {
		btnAppleLogin.gameObject.SetActive(false);
	}

	private void BindGlobalOpenIdEvent() {
		btnFbLogin.onClick.AddListener(() => SignInWithGlobalProvider(AccountProviderManager.Instance.providerFacebook));
		btnGoogleLogin.onClick.AddListener(() =>
		{
			// Google sign-in asks for confirmation first, and the sign-in starts 0.5 seconds after
			// the confirm callback fires.
			ModalFactory.Instance.ShowConfirm(Modal.ConfirmType.TrueFalse, I2.Loc.ScriptLocalization.Get("SignIn/Confirm13"),
				() => {
					Observable.Timer(TimeSpan.FromSeconds(0.5)).Subscribe(s => {
						SignInWithGlobalProvider(AccountProviderManager.Instance.providerGoogle);
					});
				}, null, null, null, TextAlignmentOptions.Center, "#5ADB00", "#FF4D00", true, true);
		});
		btnOidcLogin.onClick.AddListener(() => SignInWithGlobalProvider(AccountProviderManager.Instance.providerOidc));
		btnAppleLogin.onClick.AddListener(() => SignInWithGlobalProvider(AccountProviderManager.Instance.providerApple));
	}

	private void BindChinaOpenIdEvent() {
		// QQ and WeChat call DoLogin directly and skip the region step used by the global
		// providers.
		btnQQLogin.onClick.AddListener(() => DoLogin(AccountProviderManager.Instance.providerQQ));
		btnWechatLogin.onClick.AddListener(() => DoLogin(AccountProviderManager.Instance.providerWeChat));
		btnAppleLogin.onClick.AddListener(() => SignInWithGlobalProvider(AccountProviderManager.Instance.providerApple));
	}

	private void SetCurrentProvider(AccountProvider provider)
	{
		_currentProvider = provider;
	}

	private void OnRegionChosen(string region)
	{
		DoLogin(_currentProvider);
	}

	private void SaveRegionData(string region)
	{
		regionData = region;
	}

	private void SetRegionChooseCallback(ModalChooseRegion.OnRegionChosen callback)
	{
		if (callback == null) return;
		if (modalChooseRegion == null) return;
		// Removes the handler before adding it, so repeated login taps should not register it more
		// than once.
		modalChooseRegion.RemoveOnRegionChosen(callback);
		modalChooseRegion.AddOnRegionChosen(callback);
	}

	private static async void DoLogin(AccountProvider provider)
	{
		ModalFactory.Instance.ShowLoadingModal();
		
		try
		{
			await AccountProviderManager.Instance.SignIn(provider);
			ScenesController.ToScenes("HexagonMap");
		}
		catch (Exception e)
		{
			ErrorManager.Instance.ReportExceptionError(e);
			// Every failure is reported first. A NullReferenceException is shown as a localized
			// generic tip instead of its raw message.
			var errorMessage = e is NullReferenceException ? I2.Loc.ScriptLocalization.Get("Error/NullReferenceTip") : e.Message;

			ModalFactory.Instance.ShowTip(errorMessage, messageAlignment: TextAlignmentOptions.TopLeft);
			ModalFactory.Instance.HideLoadingModal();
		}
	}

	private void SignInWithGlobalProvider(AccountProvider provider)
	{
		// Without a region modal the login does nothing, even when no region choice is needed.
		if (modalChooseRegion == null) return;
		SetCurrentProvider(provider);
		if (AppInfo.NeedChooseRegion())
		{
			SetRegionChooseCallback(OnRegionChosen);
			modalChooseRegion.Show();
		}
		else
		{
			DoLogin(_currentProvider);
		}
	}

	private static void ToWeb()
	{
		Application.OpenURL(ServerDef.Host);
	}

	private void OnCheatPanelClicked() {
		// && binds tighter than ||, so the panel shows in any non-production environment. In
		// production it shows only when the typed account is a tester and cheats are enabled.
		panelSwitchServer.SetActive(BuildConfig.Instance.Env != "production" 
									|| RemoteServerConfig.Instance.CheckIsTester(inputAccount.text)
									&& CheatGate.Instance.IsCheatEnabled);
	}
}
