/*
 * Builds HexagonMap analytics events: no method takes an argument, so each always yields the same
 * category, action and label, and value stays at AnalyticsEvent.NoValue.
 */
using Valderix.Analytics;

namespace Valderix.AnalyticsEvents
{
  public static class HexagonMapEvents
  {
    private const string Category = "HexagonMap";

    public static IAnalyticsLog ClickAttack() => Event("Click", "Attack");
    public static IAnalyticsLog ClickAvatar() => Event("Click", "Avatar");
    /// <summary>
    /// ClickBack, ClickChooseContent and ClickShop reuse the action and label of same-named methods
    /// in other event classes; the HexagonMap category is what separates them.
    /// </summary>
    public static IAnalyticsLog ClickBack() => Event("Click", "Back");
    public static IAnalyticsLog ClickBackpack() => Event("Click", "Backpack");
    public static IAnalyticsLog ClickChooseContent() => Event("Click", "ChooseContent");
    public static IAnalyticsLog ClickCompass() => Event("Click", "Compass");
    public static IAnalyticsLog ClickForge() => Event("Click", "Forge");
    public static IAnalyticsLog ClickFriend() => Event("Click", "Friend");
    public static IAnalyticsLog ClickFriendMessage() => Event("Click", "FriendMessage");
    public static IAnalyticsLog ClickMessage() => Event("Click", "Message");
    public static IAnalyticsLog ClickMonster() => Event("Click", "Monster");
    public static IAnalyticsLog ClickRespawn() => Event("Click", "Respawn");
    public static IAnalyticsLog ClickShop() => Event("Click", "Shop");
    public static IAnalyticsLog ClickTrain() => Event("Click", "Train");
    /// <summary>
    /// The UserInfo labels form a group of their own, apart from Avatar and Message above, so those
    /// clicks are counted separately.
    /// </summary>
    public static IAnalyticsLog ClickUserInfoAvatar() => Event("Click", "UserInfoAvatar");
    public static IAnalyticsLog ClickUserInfoMessage() => Event("Click", "UserInfoMessage");
    public static IAnalyticsLog ClickUserInfoMissionBook() => Event("Click", "UserInfoMissionBook");
    public static IAnalyticsLog ClickUserInfoMode() => Event("Click", "UserInfoMode");
    public static IAnalyticsLog ClickUserInfoMonsters() => Event("Click", "UserInfoMonsters");
    public static IAnalyticsLog ClickUserInfoProfile() => Event("Click", "UserInfoProfile");
    public static IAnalyticsLog ClickUserInfoRanking() => Event("Click", "UserInfoRanking");
    /// <summary>
    /// The only non-Click event here: action Select, label Land, with no land identity recorded.
    /// </summary>
    public static IAnalyticsLog SelectLand() => Event("Select", "Land");

    /// <summary>
    /// Category is fixed by the constant; a new AnalyticsEvent is built on every call rather than
    /// cached.
    /// </summary>
    private static IAnalyticsLog Event(string action, string label, long value = AnalyticsEvent.NoValue) =>
      new AnalyticsEvent(category: Category, action: action, label: label, value: value);
  }
}
