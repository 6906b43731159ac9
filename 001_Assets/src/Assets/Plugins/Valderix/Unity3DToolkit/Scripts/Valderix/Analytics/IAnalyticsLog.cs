/// <summary>
/// Something to log (an event or a screen), written to each analytics logger.
/// </summary>
public interface IAnalyticsLog
{
    void Log(IAnalyticsLogger logger);
}
