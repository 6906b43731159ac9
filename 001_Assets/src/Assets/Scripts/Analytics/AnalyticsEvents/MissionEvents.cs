/*
 * Builds Mission analytics events: four Click events whose labels name the mission control
 * pressed, with no value.
 */
using Valderix.Analytics;

namespace Valderix.AnalyticsEvents
{
  public static class MissionEvents
  {
    private const string Category = "Mission";

    public static IAnalyticsLog ClickCompleteMission() => Event("Click", "CompleteMission");
    public static IAnalyticsLog ClickGetReward() => Event("Click", "GetReward");
    public static IAnalyticsLog ClickPauseMission() => Event("Click", "PauseMission");
    public static IAnalyticsLog ClickStartMission() => Event("Click", "StartMission");

    /// <summary>
    /// The category comes from the constant; each call returns a new AnalyticsEvent.
    /// </summary>
    private static IAnalyticsLog Event(string action, string label, long value = AnalyticsEvent.NoValue) =>
      new AnalyticsEvent(category: Category, action: action, label: label, value: value);
  }
}
