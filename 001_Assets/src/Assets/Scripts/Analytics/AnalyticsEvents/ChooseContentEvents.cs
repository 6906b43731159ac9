/*
 * Builds ChooseContent analytics events: public methods pick an action and label, and the private
 * Event adds the category and, unless a value is given, AnalyticsEvent.NoValue.
 */
using Valderix.Analytics;

namespace Valderix.AnalyticsEvents
{
  public static class ChooseContentEvents
  {
    private const string Category = "ChooseContent";

    public static IAnalyticsLog ClickBack() => Event("Click", "Back");
    /// <summary>
    /// Action and label match the ClickChooseContent methods of HexagonMapEvents and
    /// MainMenuEvents; only the category differs.
    /// </summary>
    public static IAnalyticsLog ClickChooseContent() => Event("Click", "ChooseContent");
    public static IAnalyticsLog ClickConfirm() => Event("Click", "Confirm");
    public static IAnalyticsLog ClickOk() => Event("Click", "Ok");
    public static IAnalyticsLog ClickPrevious() => Event("Click", "Previous");
    public static IAnalyticsLog ClickSelectAll() => Event("Click", "SelectAll");
    /// <summary>
    /// DeSelectAll and UnSelectAll are separate labels, so each shows up as its own event.
    /// </summary>
    public static IAnalyticsLog ClickDeSelectAll() => Event("Click", "DeSelectAll");
    public static IAnalyticsLog ClickUnSelectAll() => Event("Click", "UnSelectAll");
    public static IAnalyticsLog ClickUpdate() => Event("Click", "Update");
    public static IAnalyticsLog SelectChapter() => Event("Select", "Chapter");
    /// <summary>
    /// Same label as SelectChapter; only the action, DeSelect, tells them apart.
    /// </summary>
    public static IAnalyticsLog DeSelectChapter() => Event("DeSelect", "Chapter");
    public static IAnalyticsLog SelectContent(string label) => Event("SelectContent", label);
    /// <summary>
    /// The four Select methods from here on carry the caller's number as value: SelectPublisher(7)
    /// gives action Select, label Publisher, value 7.
    /// </summary>
    public static IAnalyticsLog SelectPublisher(long value) => Event("Select", "Publisher", value);
    public static IAnalyticsLog SelectSubject(long value) => Event("Select", "Subject", value);
    public static IAnalyticsLog SelectBookVolume(long value) => Event("Select", "BookVolume", value);
    public static IAnalyticsLog SelectSection(long value) => Event("Select", "Section", value);

    private static IAnalyticsLog Event(string action, string label, long value = AnalyticsEvent.NoValue) =>
      new AnalyticsEvent(category: Category, action: action, label: label, value: value);
  }
}
