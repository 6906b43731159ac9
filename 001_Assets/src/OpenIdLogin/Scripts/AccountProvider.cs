using System.Collections.Generic;
using MiniJSON;
using UniRx.Async;

/// <summary>
/// One way to sign in. Name is what PreferenceManager.LoginProvider keeps, UserId the provider's id of the user.
/// </summary>
public abstract class AccountProvider
{
    protected AccountProvider(string name)
    {
        Name = name;
    }

    public string Name { get; }

    public string UserId { get; protected set; } = "";

    /// <summary>Does the provider's own sign-in (if any) and builds the request that signs in on the server.</summary>
    public abstract UniTask<ValderixRequest> CreateSignInRequest();

    public virtual void SignOut()
    {
    }

    public static string GetSignUpInfoString(string providerName)
    {
        return Json.Serialize(new Dictionary<string, object>
        {
            {"provider", providerName},
            {"device", AppSystemInfo.InfoData}
        });
    }
}
