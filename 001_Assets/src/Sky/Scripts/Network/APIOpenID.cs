/*
 * Builds the sign-in requests for third-party accounts: Facebook, Google, Apple, QQ, WeChat and an
 * OpenID Connect provider. Each method puts the provider's token, and sometimes a user id, into
 * the path or query of its own endpoint under the open_id base. Every call sends the same body:
 * the country key from AppInfo and the sign-up info from AccountProvider, labelled with the
 * provider name. Every call also passes false as the third argument, as the phone sign-up calls
 * do.
 */
using System.Collections.Generic;
using BestHTTP;

public class APIOpenID
{
    private static string Module
    {
        get
        {
            return $"{ServerDef.Host}/api/open_id";
        }
    }

    public static ValderixRequest FacebookSignIn(string token, string fbUserId)
    {
        // Facebook, QQ and WeChat put the token and user id into path segments as given.
        var module = $"{Module}/facebook/{token}/{fbUserId}";
        var data = new Dictionary<string, object>
        {
            {"country", AppInfo.GetCountryKey()},
            {"sign_up_info", AccountProvider.GetSignUpInfoString("Facebook")},
        };
        return new ValderixRequest(module, data, false);
    }

    public static ValderixRequest GoogleSignIn(string idToken)
    {
        var module = $"{Module}/google?id_token={idToken}";
        var data = new Dictionary<string, object>
        {
            {"country", AppInfo.GetCountryKey()},
            {"sign_up_info", AccountProvider.GetSignUpInfoString("Google")},
        };
        return new ValderixRequest(module, data, false);
    }

    public static ValderixRequest AppleSignIn(string idToken)
    {
        var module = $"{Module}/apple_id?id_token={idToken}";
        var data = new Dictionary<string, object>
        {
            {"country", AppInfo.GetCountryKey()},
            {"sign_up_info", AccountProvider.GetSignUpInfoString("Apple")},
        };
        return new ValderixRequest(module, data, false);
    }

    public static ValderixRequest QQSignIn(string token, string userId, string userName = "")
    {
        // With the default empty userName, the path ends in a trailing slash, as in
        // .../qq/abc/42/.
        var module = $"{Module}/qq/{token}/{userId}/{userName}";
        var data = new Dictionary<string, object>
        {
            {"country", AppInfo.GetCountryKey()},
            {"sign_up_info", AccountProvider.GetSignUpInfoString("QQ")},
        };
        return new ValderixRequest(module, data, false);
    }

    public static ValderixRequest WeChatSignIn(string token, string userId)
    {
        var module = $"{Module}/wechat/{token}/{userId}";
        var data = new Dictionary<string, object>
        {
            {"country", AppInfo.GetCountryKey()},
            {"sign_up_info", AccountProvider.GetSignUpInfoString("WeChat")},
        };
        return new ValderixRequest(module, data, false);
    }

    public static ValderixRequest OidcSignIn(string accessToken, string idToken)
    {
        // This is the only call carrying two tokens, and both go in the query string.
        var module = $"{Module}/tw_edu?access_token={accessToken}&id_token={idToken}";
        var data = new Dictionary<string, object>
        {
            {"country", AppInfo.GetCountryKey()},
            {"sign_up_info", AccountProvider.GetSignUpInfoString("Oidc")},
        };
        return new ValderixRequest(module, data, false);
    }
}
