/*
 * Gives I2 Localization's current language code through a singleton.
 */
using I2.Loc;

public class LanguageLoader : Singleton<LanguageLoader>
{
    public string CurrentLanguageCode => LocalizationManager.CurrentLanguageCode;
}
