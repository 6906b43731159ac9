/*
 * Singleton that passes each analytics log to a Unity logger and an Amplitude logger, as a
 * per-call config allows. Initialize adds any logger left unassigned as a component on the same
 * GameObject.
 */
using UnityEngine;

public class AnalyticsManager : Singleton<AnalyticsManager>
{
    public UnityAnalyticsLogger unityAnalyticsLogger;
    public AmplitudeAnalyticsLogger amplitudeAnalyticsLogger;
    protected override void Initialize()
    {
        if (unityAnalyticsLogger == null) unityAnalyticsLogger = gameObject.AddComponent<UnityAnalyticsLogger>();
        if (amplitudeAnalyticsLogger == null) amplitudeAnalyticsLogger = gameObject.AddComponent<AmplitudeAnalyticsLogger>();
    }
    public void Log(IAnalyticsLog analyticsLog, AnalyticsLoggerConfig logConfig = null)
    {
        // With no config given, AnalyticsLoggerConfig.ExceptAmplitude decides which loggers
        // receive the log.
        if (logConfig == null)
        {
            logConfig = AnalyticsLoggerConfig.ExceptAmplitude;
        }
        if (unityAnalyticsLogger != null && logConfig.IsLogUnity)
        {
            // The log object chooses which logger method to call, so the same log can be sent to
            // both loggers.
            analyticsLog.Log(unityAnalyticsLogger);
        }
        if (amplitudeAnalyticsLogger != null && logConfig.IsLogAmplitude)
        {
            analyticsLog.Log(amplitudeAnalyticsLogger);
        }
    }
}
