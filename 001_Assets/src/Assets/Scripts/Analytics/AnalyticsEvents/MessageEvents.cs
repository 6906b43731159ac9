/*
 * Builds Message analytics events, all action Click; each label names the clicked tab or message
 * entry.
 */
using Valderix.Analytics;

namespace Valderix.AnalyticsEvents
{
  public static class MessageEvents
  {
    private const string Category = "Message";

    public static IAnalyticsLog ClickDeletePrivateMsg() => Event("Click", "DeletePrivateMsg");
    public static IAnalyticsLog ClickGroupMsg() => Event("Click", "GroupMsg");
    /// <summary>
    /// Tab labels and message labels stay apart, so opening the Group tab and clicking a group
    /// message are separate events.
    /// </summary>
    public static IAnalyticsLog ClickGroupTab() => Event("Click", "GroupTab");
    public static IAnalyticsLog ClickPrivateTab() => Event("Click", "PrivateTab");
    public static IAnalyticsLog ClickPrivteMsg() => Event("Click", "PrivteMsg");
    public static IAnalyticsLog ClickPublicMsg() => Event("Click", "PublicMsg");
    public static IAnalyticsLog ClickPublicTab() => Event("Click", "PublicTab");

    /// <summary>
    /// Value stays at NoValue.
    /// </summary>
    private static IAnalyticsLog Event(string action, string label, long value = AnalyticsEvent.NoValue) =>
      new AnalyticsEvent(category: Category, action: action, label: label, value: value);
  }
}
