/*
 * Builds the single Secret analytics event, action Event with label CheatGatePassed and no value.
 */
using Valderix.Analytics;

namespace Valderix.AnalyticsEvents
{
  public static class SecretEvents
  {
    private const string Category = "Secret";

    /// <summary>
    /// Takes no argument, so every call gives the same event.
    /// </summary>
    public static IAnalyticsLog CheatGatePassed() => Event("Event", "CheatGatePassed");

    private static IAnalyticsLog Event(string action, string label, long value = AnalyticsEvent.NoValue) =>
      new AnalyticsEvent(category: Category, action: action, label: label, value: value);
  }
}
