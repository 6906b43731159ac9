using UnityEngine;

/// <summary>
/// Amplitude settings: sending is on for production builds only; no API key ships with this code.
/// </summary>
public static class AmplitudeAnalyticsDef
{
    public const string ApiKey = "";
    public const string ProductName = "PaGamO";

    public static bool IsEnabled => Singleton<BuildConfig>.Instance.IsProduction();
    public static string BundleIdentifier => Application.identifier;
    public static string BundleVersion => Application.version;
}
