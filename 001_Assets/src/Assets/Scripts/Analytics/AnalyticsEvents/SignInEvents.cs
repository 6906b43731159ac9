/*
 * Builds SignIn analytics events, using action Success or Failure with labels that repeat the
 * outcome.
 */
using Valderix.Analytics;

namespace Valderix.AnalyticsEvents
{
  public static class SignInEvents
  {
    private const string Category = "SignIn";

    public static IAnalyticsLog ActivateItTeacherAccountSuccess() => Event("Success", "ActivateItTeacherAccountSuccess");
    /// <summary>
    /// Failure events take no argument, so they record no cause.
    /// </summary>
    public static IAnalyticsLog AutoSignInFailed() => Event("Failure", "AutoSignInFailed");
    /// <summary>
    /// The only one with a value, passed through from the caller: AutoSignInSuccess(3) gives value
    /// 3.
    /// </summary>
    public static IAnalyticsLog AutoSignInSuccess(long value) => Event("Success", "AutoSignInSuccess", value);
    public static IAnalyticsLog MergeAccountFailed() => Event("Failure", "MergeAccountFailed");
    public static IAnalyticsLog MergeAccountSuccess() => Event("Success", "MergeAccountSuccess");

    private static IAnalyticsLog Event(string action, string label, long value = AnalyticsEvent.NoValue) =>
      new AnalyticsEvent(category: Category, action: action, label: label, value: value);
  }
}
