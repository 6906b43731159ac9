/*
 * Tells whether a name ends with the current upper-case language code, or with its part after the
 * hyphen: "zh-TW" checks for "TW".
 */
using I2.Loc;

public class LanguageUtil : Singleton<LanguageUtil>
{
    public bool IsCurrentLanguageCode(string objName)
    {
        var currentLanguageCode = LocalizationManager.CurrentLanguageCode.ToUpper();
        if (currentLanguageCode.Contains("-")) currentLanguageCode = currentLanguageCode.Split('-')[1].ToUpper();
        return objName.EndsWith(currentLanguageCode);
    }
}
