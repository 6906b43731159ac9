/*
 * Builds Ranking analytics events; all are Click events except ChangeClass, and none carries a
 * value.
 */
using Valderix.Analytics;

namespace Valderix.AnalyticsEvents
{
  public static class RankingEvents
  {
    private const string Category = "Ranking";

    /// <summary>
    /// Action Change, label Class: logs that a class was changed without saying which one.
    /// </summary>
    public static IAnalyticsLog ChangeClass() => Event("Change", "Class");
    public static IAnalyticsLog ClickAnswerRanking() => Event("Click", "AnswerRanking");
    /// <summary>
    /// ClassDropDown and ClassDropDownTriangle are separate labels, so clicks on the two parts are
    /// counted apart.
    /// </summary>
    public static IAnalyticsLog ClickClassDropDown() => Event("Click", "ClassDropDown");
    public static IAnalyticsLog ClickClassDropDownTriangle() => Event("Click", "ClassDropDownTriangle");
    public static IAnalyticsLog ClickClassMenuBack() => Event("Click", "ClassMenuBack");
    public static IAnalyticsLog ClickClassMenuConfirm() => Event("Click", "ClassMenuConfirm");
    /// <summary>
    /// Rank, ShowMyRank and TopPlayers stay distinct labels.
    /// </summary>
    public static IAnalyticsLog ClickRank() => Event("Click", "Rank");
    public static IAnalyticsLog ClickShowMyRank() => Event("Click", "ShowMyRank");
    public static IAnalyticsLog ClickTerritoryRanking() => Event("Click", "TerritoryRanking");
    public static IAnalyticsLog ClickTopPlayers() => Event("Click", "TopPlayers");

    private static IAnalyticsLog Event(string action, string label, long value = AnalyticsEvent.NoValue) =>
      new AnalyticsEvent(category: Category, action: action, label: label, value: value);
  }
}
