using System.Collections.Generic;
using UniRx.Async;

/// <summary>
/// Sends the update-user-info form; a school not in schoolId (ids by name) is sent by its name.
/// </summary>
public class UserInfoManager : Singleton<UserInfoManager>
{
    public readonly Dictionary<string, string> schoolId = new Dictionary<string, string>();

    public async UniTask UpdateUserInfo(APIUsers.BasicInfoParameters basicInfoParameters)
    {
        await Singleton<RequestManager>.Instance.DoQueryAsync(APIUsers.UpdateUserInfo(basicInfoParameters));
    }
}
