/*
 * Logs a screen view by passing its stored name to the logger's LogScreen.
 */
namespace Valderix.Amplitude
{
  public class AnalyticsScreen : IAnalyticsLog
  {
    private readonly string _screenName;

    public AnalyticsScreen(string screenName)
    {
      _screenName = screenName;
    }

    public void Log(IAnalyticsLogger logger)
    {
      logger.LogScreen(_screenName);
    }
  }
}
