/// <summary>
/// Which loggers a log goes to.
/// </summary>
public class AnalyticsLoggerConfig
{
    /// <summary>
    /// The constructor is private, so these two presets are the only instances. All sends to both
    /// Unity and Amplitude.
    /// </summary>
    public static readonly AnalyticsLoggerConfig All = new AnalyticsLoggerConfig(true, true);
    /// <summary>
    /// Sends to Unity but not Amplitude.
    /// </summary>
    public static readonly AnalyticsLoggerConfig ExceptAmplitude = new AnalyticsLoggerConfig(true, false);

    public bool IsLogUnity { get; }
    public bool IsLogAmplitude { get; }

    private AnalyticsLoggerConfig(bool isLogUnity, bool isLogAmplitude)
    {
        IsLogUnity = isLogUnity;
        IsLogAmplitude = isLogAmplitude;
    }
}
