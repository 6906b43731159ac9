using UniRx.Async;

/// <summary>
/// Sign in with the game's own account and password, or a school group's account (GroupId is the group's prefix).
/// </summary>
public class PaGamOAccountProvider : AccountProvider
{
    public const string ProviderName = "DalteTo";

    public PaGamOAccountProvider() : base(ProviderName)
    {
    }

    public string Account { get; private set; } = "";

    public string Password { get; private set; } = "";

    public string GroupId { get; private set; } = "";

    public void SetUserInfo(string account, string password, string groupId = "")
    {
        Account = account ?? "";
        Password = password ?? "";
        GroupId = groupId ?? "";
        UserId = Account;
    }

    public override UniTask<ValderixRequest> CreateSignInRequest()
    {
        return UniTask.FromResult(APIBase.SignIn(Account, Password, GroupId));
    }
}
