using I2.Loc;
using UniRx.Async;
using UnityEngine;

/// <summary>
/// A language button of the settings: switches the game and the user's server locale to _Language.
/// </summary>
public class ChangeLanguage : MonoBehaviour
{
    public string _Language;

    public async UniTask<string> ApplyLanguage()
    {
        var languageCode = LocalizationManager.GetLanguageCode(_Language);
        await Singleton<RequestManager>.Instance.DoQueryAsync(APIUsers.ChangeLanguage(languageCode));
        LocalizationManager.CurrentLanguageCode = languageCode;
        return languageCode;
    }
}
