/// <summary>
/// String constants for the English and two Chinese language codes.
/// </summary>
public static class LanguageCode
{
    public const string EN = "en";
    public const string TW = "zh-TW";
    public const string CN = "zh-CN";
}
