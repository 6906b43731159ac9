/*
 * Builds AnswerQuestion analytics events; each call returns a new AnalyticsEvent, and nothing is
 * sent until its Log is handed a logger.
 */
using Valderix.Analytics;

namespace Valderix.AnalyticsEvents
{
  public static class AnswerQuestionEvents
  {
    private const string Category = "AnswerQuestion";

    public static IAnalyticsLog AnswerCorrect() => Event("Event", "AnswerCorrect");
    public static IAnalyticsLog AnswerWrong() => Event("Event", "AnswerWrong");
    public static IAnalyticsLog AnswerGiveUp() => Event("Event", "AnswerGiveUp");
    public static IAnalyticsLog AnswerResume() => Event("Event", "AnswerResume");
    public static IAnalyticsLog ClickExplanation() => Event("Click", "Explanation");
    /// <summary>
    /// The caller's label passes through unchanged: AnswerException("Timeout") gives action
    /// AnswerException, label Timeout, value NoValue.
    /// </summary>
    public static IAnalyticsLog AnswerException(string label) => Event("AnswerException", label);
    public static IAnalyticsLog GiveUpException(string label) => Event("GiveUpException", label);

    /// <summary>
    /// The category comes only from the constant, so callers cannot change it.
    /// </summary>
    private static IAnalyticsLog Event(string action, string label, long value = AnalyticsEvent.NoValue) =>
      new AnalyticsEvent(category: Category, action: action, label: label, value: value);
  }
}
