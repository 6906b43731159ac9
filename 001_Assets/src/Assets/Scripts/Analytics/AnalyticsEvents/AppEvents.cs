/*
 * Builds App analytics events, each a new AnalyticsEvent with category App and no value.
 */
using Valderix.Analytics;

namespace Valderix.AnalyticsEvents
{
  public static class AppEvents
  {
    private const string Category = "App";

    public static IAnalyticsLog AppStart() => Event("Event", "AppStart");
    public static IAnalyticsLog AppQuit() => Event("Event", "AppQuit");
    /// <summary>
    /// Resume and suspend take the label from the caller and use their own name as the action,
    /// unlike the fixed Event action of the others.
    /// </summary>
    public static IAnalyticsLog AppResume(string label) => Event("AppResume", label);
    public static IAnalyticsLog AppSuspend(string label) => Event("AppSuspend", label);
    public static IAnalyticsLog AppConnectNoNetwork() => Event("Event", "AppConnectNoNetwork");

    private static IAnalyticsLog Event(string action, string label, long value = AnalyticsEvent.NoValue) =>
      new AnalyticsEvent(category: Category, action: action, label: label, value: value);
  }
}
