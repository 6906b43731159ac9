/*
 * Builds Friend analytics events; every one uses action Click with a label naming the control, and
 * none carries a value.
 */
using Valderix.Analytics;

namespace Valderix.AnalyticsEvents
{
  public static class FriendEvents
  {
    private const string Category = "Friend";

    public static IAnalyticsLog ClickAcceptInvitation() => Event("Click", "AcceptInvitation");
    public static IAnalyticsLog ClickCancelInvitation() => Event("Click", "CancelInvitation");
    public static IAnalyticsLog ClickDeleteFriend() => Event("Click", "DeleteFriend");
    public static IAnalyticsLog ClickReceiveEnergy() => Event("Click", "ReceiveEnergy");
    /// <summary>
    /// ReceiveSendEnergy is its own label, counted apart from ReceiveEnergy and SendEnergy.
    /// </summary>
    public static IAnalyticsLog ClickReceiveSendEnergy() => Event("Click", "ReceiveSendEnergy");
    public static IAnalyticsLog ClickRejectInvitation() => Event("Click", "RejectInvitation");
    public static IAnalyticsLog ClickSearchFriend() => Event("Click", "SearchFriend");
    public static IAnalyticsLog ClickSendEnergy() => Event("Click", "SendEnergy");
    public static IAnalyticsLog ClickSendInvitation() => Event("Click", "SendInvitation");
    /// <summary>
    /// The event records that sorting was clicked, not which order was chosen, since no argument is
    /// taken.
    /// </summary>
    public static IAnalyticsLog ClickSortList() => Event("Click", "SortList");
    public static IAnalyticsLog ClickTabMyFriends() => Event("Click", "TabMyFriends");
    public static IAnalyticsLog ClickTabSearch() => Event("Click", "TabSearch");
    public static IAnalyticsLog ClickToFriendLocation() => Event("Click", "ToFriendLocation");

    /// <summary>
    /// Each call makes a fresh object; value stays at AnalyticsEvent.NoValue because no public
    /// method here passes one.
    /// </summary>
    private static IAnalyticsLog Event(string action, string label, long value = AnalyticsEvent.NoValue) =>
      new AnalyticsEvent(category: Category, action: action, label: label, value: value);
  }
}
