/*
 * Holds one analytics event and forwards it to a logger. Log picks the LogEvent overload that
 * matches the constructor used.
 */
namespace Valderix.Analytics
{
  /// <summary>
  /// An event: a plain name, or a category/action/label with a value (-1 when none).
  /// </summary>
  public class AnalyticsEvent : IAnalyticsLog
  {
    public const long NoValue = -1;

    private readonly string _name;
    private readonly string _category;
    private readonly string _action;
    private readonly string _label;
    private readonly long _value;

    public AnalyticsEvent(string value)
    {
      _name = value;
    }

    public AnalyticsEvent(string category, string action, string label, long value = NoValue)
    {
      _category = category;
      _action = action;
      _label = label;
      _value = value;
    }

    public void Log(IAnalyticsLogger logger)
    {
      // The four-part constructor never sets _name, so such events always take the else branch.
      if (_name != null)
      {
        logger.LogEvent(_name);
      }
      else
      {
        logger.LogEvent(_category, _action, _label, _value);
      }
    }
  }
}
