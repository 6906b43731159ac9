/*
 * Signs in by asking the chosen provider for a sign-in request, sending it through RequestManager
 * and building the current User and token from the server's JSON. After a successful sign-in it
 * stores the provider name, user id and, for the account-and-password provider, the credentials
 * and group id, so AutoSignIn can repeat the sign-in later. Providers are built once, lazily, and
 * shared by name. The active provider is kept so that plug-in callbacks arriving during sign-in
 * reach its OpenId object. SignOut reverses everything and returns to the sign-in scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiniJSON;
using UniRx.Async;
using UnityEngine;
using Valderix.OpenId;

/// <summary>
/// Signs the player in with one of the providers, keeps the signed-in user (UserManager.currentUser) and the server's
/// token, and remembers the provider and credentials (PreferenceManager) so that the next start signs in by itself.
/// The OpenId plug-ins answer through UnitySendMessage to this object: OnReady, OnAuthorized.
/// </summary>
public class AccountProviderManager : Singleton<AccountProviderManager>
{
    /// <summary>
    /// Written directly to PlayerPrefs by SaveProvider and read by AutoSignIn; SignOut deletes it.
    /// </summary>
    private const string PrefGroupId = "LoginGroupId";

    /// <summary>
    /// Null until the first Provider lookup builds it; keyed by each provider's Name.
    /// </summary>
    private Dictionary<string, AccountProvider> _providers;
    /// <summary>
    /// Set before the sign-in request is created, so OnReady and OnAuthorized can reach the
    /// provider's OpenId while it is still signing in.
    /// </summary>
    private AccountProvider _activeProvider;

    public PaGamOAccountProvider providerPaGamO => (PaGamOAccountProvider) Provider(PaGamOAccountProvider.ProviderName);
    public AccountProvider providerFacebook => Provider("Facebook");
    public AccountProvider providerGoogle => Provider("Google");
    public AccountProvider providerOidc => Provider("Oidc");
    public AccountProvider providerApple => Provider("Apple");
    public AccountProvider providerQQ => Provider("QQ");
    public AccountProvider providerWeChat => Provider("WeChat");

    /// <summary>The token the server gave at sign-in; sent with the requests that need it.</summary>
    public string Token { get; private set; }

    /// <summary>
    /// Set by SignOut; cleared by SetSignedInUser and Reset.
    /// </summary>
    public bool IsSignOut { get; private set; }

    /// <summary>
    /// An exception from any step propagates before SaveProvider, so the stored provider and
    /// credentials keep their earlier values and no user is set.
    /// </summary>
    public async UniTask SignIn(AccountProvider provider)
    {
        _activeProvider = provider;
        var request = await provider.CreateSignInRequest();
        var response = await Singleton<RequestManager>.Instance.DoQueryAsync(request);
        SetSignedInUser(response.GetJsonData());
        SaveProvider(provider);
    }

    public async UniTask SignUp(string account, string password)
    {
        // Only registers the account; it neither signs in nor stores anything.
        await Singleton<RequestManager>.Instance.DoQueryAsync(APIBase.SignUp(account, password));
    }

    /// <summary>Signs in again with the provider and credentials kept from the last sign-in.</summary>
    public async UniTask AutoSignIn()
    {
        // An empty or unknown stored name makes Provider return null, so the sign-in falls back to
        // the account-and-password provider, as it does after SignOut.
        var provider = Provider(PreferenceManager.LoginProvider) ?? providerPaGamO;
        if (provider is PaGamOAccountProvider paGamOProvider)
        {
            // Restores the stored credentials into the shared provider instance before SignIn
            // builds its request from them.
            paGamOProvider.SetUserInfo(PreferenceManager.Account, PreferenceManager.Password, PlayerPrefs.GetString(PrefGroupId, ""));
        }

        await SignIn(provider);
    }

    public void SignOut()
    {
        IsSignOut = true;
        // A server sign-out is sent only when a token exists. SendSignOut is async void and runs
        // until its first await before returning, so the request is already issued when Token is
        // set to null below.
        if (!string.IsNullOrEmpty(Token))
        {
            SendSignOut();
        }

        Token = null;
        (Provider(PreferenceManager.LoginProvider) ?? _activeProvider)?.SignOut();
        // Clearing the stored sign-in makes HasUserDataInPref false and sends the next AutoSignIn
        // to the fallback provider with empty credentials.
        PreferenceManager.Account = "";
        PreferenceManager.Password = "";
        PreferenceManager.LoginProvider = "";
        PreferenceManager.LoginProviderId = "";
        PlayerPrefs.DeleteKey(PrefGroupId);
        Singleton<UserManager>.Instance.ResetCurrentUser();
        // The scene change is not awaited.
        ScenesController.ToScenes(ScenesController.ScenesSignIn).Forget();
    }

    /// <summary>
    /// Clears the sign-out flag and drops the active provider, so later plug-in callbacks are
    /// ignored.
    /// </summary>
    public void Reset()
    {
        IsSignOut = false;
        _activeProvider = null;
    }

    // UnitySendMessage targets of the OpenId plug-ins
    public void OnReady(string result)
    {
        (_activeProvider as OpenIdAccountProvider)?.OpenId?.OnReady(result);
    }

    /// <summary>
    /// Forwards only when the active provider is an OpenId provider with a plug-in; Apple's plug-in
    /// is null, so its callbacks are dropped.
    /// </summary>
    public void OnAuthorized(string result)
    {
        (_activeProvider as OpenIdAccountProvider)?.OpenId?.OnAuthorized(result);
    }

    /// <summary>
    /// Returns the provider registered under the name, or null when the name is null or unknown.
    /// </summary>
    private AccountProvider Provider(string name)
    {
        if (_providers == null)
        {
            // The plug-ins are given this GameObject's name as the receiver of their
            // UnitySendMessage callbacks.
            var receiver = gameObject.name;
            var providers = new AccountProvider[]
            {
                new PaGamOAccountProvider(),
                new OpenIdAccountProvider("Facebook", new OpenIdFacebookAndroid(receiver),
                    o => APIOpenID.FacebookSignIn(o.GetAccessToken(), o.GetUserId())),
                new OpenIdAccountProvider("Google", new OpenIdGoogle(receiver), o => APIOpenID.GoogleSignIn(o.GetIdToken())),
                new OpenIdAccountProvider("Apple", null, o => APIOpenID.AppleSignIn(o.GetIdToken())),
                new OpenIdAccountProvider("Oidc", new OpenIdAppAndroid(receiver, Resources.Load<AppLoginConfig>("OpenId/AppLoginConfig")),
                    o => APIOpenID.OidcSignIn(o.GetAccessToken(), o.GetIdToken())),
                new OpenIdAccountProvider("QQ", new OpenIdQQAndroid(receiver, Resources.Load<QQLoginConfig>("OpenId/QQLoginConfig")),
                    o => APIOpenID.QQSignIn(o.GetAccessToken(), o.GetUserId(), o.GetUserName())),
                new OpenIdAccountProvider("WeChat", new OpenIdWechatAndroid(receiver, Resources.Load<WechatLoginConfig>("OpenId/WechatLoginConfig")),
                    o => APIOpenID.WeChatSignIn(o.GetAccessToken(), o.GetUserId())),
            };
            // ToDictionary throws on a duplicate Name, so every provider name must be distinct.
            _providers = providers.ToDictionary(p => p.Name);
        }

        return name != null && _providers.TryGetValue(name, out var provider) ? provider : null;
    }

    /// <summary>
    /// Errors are only logged, so a failed server sign-out never stops the local sign-out.
    /// </summary>
    private async void SendSignOut()
    {
        try
        {
            await Singleton<RequestManager>.Instance.DoQueryAsync(APIUsers.SignOut());
        }
        catch (Exception e)
        {
            Debug.Log("Sign out: " + e.Message);
        }
    }

    private void SaveProvider(AccountProvider provider)
    {
        PreferenceManager.LoginProvider = provider.Name;
        PreferenceManager.LoginProviderId = provider.UserId;
        // Only the account-and-password provider stores account, password and group id; the others
        // keep just their name and user id.
        if (provider is PaGamOAccountProvider paGamOProvider)
        {
            PreferenceManager.Account = paGamOProvider.Account;
            PreferenceManager.Password = paGamOProvider.Password;
            PlayerPrefs.SetString(PrefGroupId, paGamOProvider.GroupId);
        }
    }

    private void SetSignedInUser(Dictionary<string, object> data)
    {
        // The response must contain a "user" dictionary; otherwise the lookup or the cast throws
        // and no user is set.
        var userData = (Dictionary<string, object>) data["user"];
        // Missing or null text fields become null and missing ints 0, except grade, which becomes
        // -1. need_merge_account is false when absent.
        var user = new User
        {
            id = ToInt(userData, "id"),
            unique_id = ToText(userData, "unique_id"),
            account = ToText(userData, "account"),
            email = ToText(userData, "email"),
            language_setting = ToText(userData, "language_setting"),
            nickname = ToText(userData, "nickname"),
            realname = ToText(userData, "realname"),
            avatar_url = ToText(userData, "avatar_url"),
            grade = userData.ContainsKey("grade") && userData["grade"] != null ? ToInt(userData, "grade") : -1,
            current_course_id = ToInt(userData, "current_course_id"),
            need_merge_account = userData.ContainsKey("need_merge_account") && Convert.ToBoolean(userData["need_merge_account"]),
            MissionNotifications = new APIBase.SignInResponse(data).User.NotifyInfos.Select(ToMissionNotification).ToArray()
        };
        // Kept only when the value is a JSON object; otherwise user_missing_data is left
        // unchanged.
        if (userData.TryGetValue("user_missing_data", out var missingData) && missingData is Dictionary<string, object> missing)
        {
            user.user_missing_data = missing;
        }

        // The game character is optional; without it, SetGc is not called.
        if (data.TryGetValue("gamecharacter", out var gcObject) && gcObject is Dictionary<string, object> gcData)
        {
            var gc = Gamecharacter.FromJson(gcData);
            // Without quota_maximum, the current quota is used as the maximum.
            gc.quota_maximum = gcData.ContainsKey("quota_maximum") ? Convert.ToSingle(gcData["quota_maximum"]) : gc.quota;
            if (gcData.TryGetValue("pet_info", out var petInfo) && petInfo != null)
            {
                // pet_info is stored back as a JSON string.
                gc.partner_info = Json.Serialize(petInfo);
            }

            user.SetGc(gc);
        }

        // The current user is replaced last, after the token and the flag are set.
        Token = ToText(data, "token");
        IsSignOut = false;
        Singleton<UserManager>.Instance.currentUser = user;
    }

    /// <summary>
    /// Subscription notices map to their own type; any other notice is cast to the unfinished-init
    /// type, so an unexpected subtype throws InvalidCastException.
    /// </summary>
    private static MissionNotification ToMissionNotification(APIBase.SignInResponse.UserResponse.NotifyInfoResponse info)
    {
        switch (info)
        {
            case APIBase.SignInResponse.UserResponse.NewSubscriptionNotifyInfoResponse subscription:
                return NewSubscriptionMissionNotification.FromResponse(subscription);
            default:
                return UnFinishedInitMissionNotification.FromResponse(
                    (APIBase.SignInResponse.UserResponse.UnFinishedInitMissionNotifyInfoResponse) info);
        }
    }

    /// <summary>
    /// Returns null for a missing key or a null value; otherwise the value's ToString.
    /// </summary>
    private static string ToText(Dictionary<string, object> data, string key)
    {
        return data.TryGetValue(key, out var value) && value != null ? value.ToString() : null;
    }

    /// <summary>
    /// Returns 0 for a missing key or a null value; Convert.ToInt32 accepts the long or double
    /// values that JSON numbers parse into.
    /// </summary>
    private static int ToInt(Dictionary<string, object> data, string key)
    {
        return data.TryGetValue(key, out var value) && value != null ? Convert.ToInt32(value) : 0;
    }
}
