/*
 * Builds MainMenu analytics events, all with action Click and a label naming the menu entry, and
 * no value.
 */
using Valderix.Analytics;

namespace Valderix.AnalyticsEvents
{
  public static class MainMenuEvents
  {
    private const string Category = "MainMenu";

    /// <summary>
    /// Shares action and label with ChooseContentEvents and HexagonMapEvents; only the MainMenu
    /// category differs.
    /// </summary>
    public static IAnalyticsLog ClickChooseContent() => Event("Click", "ChooseContent");
    public static IAnalyticsLog ClickCourseLobby() => Event("Click", "CourseLobby");
    /// <summary>
    /// Help, HelpCenter and Intercom are three distinct labels, each counted apart.
    /// </summary>
    public static IAnalyticsLog ClickHelp() => Event("Click", "Help");
    public static IAnalyticsLog ClickHelpCenter() => Event("Click", "HelpCenter");
    public static IAnalyticsLog ClickIntercom() => Event("Click", "Intercom");
    public static IAnalyticsLog ClickLogOut() => Event("Click", "LogOut");
    public static IAnalyticsLog ClickMap() => Event("Click", "Map");
    public static IAnalyticsLog ClickSettings() => Event("Click", "Settings");
    public static IAnalyticsLog ClickShop() => Event("Click", "Shop");
    public static IAnalyticsLog ClickTutorial() => Event("Click", "Tutorial");

    /// <summary>
    /// Each call returns a new event.
    /// </summary>
    private static IAnalyticsLog Event(string action, string label, long value = AnalyticsEvent.NoValue) =>
      new AnalyticsEvent(category: Category, action: action, label: label, value: value);
  }
}
