/*
 * Builds Settings analytics events: Click events for panels and buttons, Turn events for sound and
 * volume states, a Change event and one caller-labelled language event.
 */
using Valderix.Analytics;

namespace Valderix.AnalyticsEvents
{
  public static class SettingsEvents
  {
    private const string Category = "Settings";

    public static IAnalyticsLog ChangePasswordSuccess() => Event("Change", "PasswordSuccess");
    /// <summary>
    /// Same action and label as the other ClickBack methods; the Settings category separates them.
    /// </summary>
    public static IAnalyticsLog ClickBack() => Event("Click", "Back");
    public static IAnalyticsLog ClickPanelLanguage() => Event("Click", "PanelLanguage");
    public static IAnalyticsLog ClickPanelPassword() => Event("Click", "PanelPassword");
    public static IAnalyticsLog ClickPanelSound() => Event("Click", "PanelSound");
    public static IAnalyticsLog ClickPasswordOk() => Event("Click", "PasswordOk");
    /// <summary>
    /// Action SelectLanguage with the caller's label, e.g. SelectLanguage("en") gives label en.
    /// </summary>
    public static IAnalyticsLog SelectLanguage(string label) => Event("SelectLanguage", label);
    /// <summary>
    /// The three Turn labels are distinct, so SoundOff and VolumeSilent never merge.
    /// </summary>
    public static IAnalyticsLog TurnSoundOff() => Event("Turn", "SoundOff");
    public static IAnalyticsLog TurnSoundOn() => Event("Turn", "SoundOn");
    public static IAnalyticsLog TurnVolumeSilent() => Event("Turn", "VolumeSilent");

    private static IAnalyticsLog Event(string action, string label, long value = AnalyticsEvent.NoValue) =>
      new AnalyticsEvent(category: Category, action: action, label: label, value: value);
  }
}
