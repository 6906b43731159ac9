/*
 * Builds PlayMode analytics events for the SaveEnergyOn and SaveEnergyOff clicks, each with no
 * value.
 */
using Valderix.Analytics;

namespace Valderix.AnalyticsEvents
{
  public static class PlayModeEvents
  {
    private const string Category = "PlayMode";

    /// <summary>
    /// Off and On are separate labels, so the event itself records which state was picked.
    /// </summary>
    public static IAnalyticsLog ClickSaveEnergyOff() => Event("Click", "SaveEnergyOff");
    public static IAnalyticsLog ClickSaveEnergyOn() => Event("Click", "SaveEnergyOn");

    private static IAnalyticsLog Event(string action, string label, long value = AnalyticsEvent.NoValue) =>
      new AnalyticsEvent(category: Category, action: action, label: label, value: value);
  }
}
