/*
 * Builds SignUp analytics events: fixed Click and Success events, two of which carry the caller's
 * value, plus SignUpFailed with the caller's label.
 */
using Valderix.Analytics;

namespace Valderix.AnalyticsEvents
{
  public static class SignUpEvents
  {
    private const string Category = "SignUp";

    public static IAnalyticsLog ClickReSendSmsVerification() => Event("Click", "ReSendSmsVerification");
    public static IAnalyticsLog ClickSendSmsVerification() => Event("Click", "SendSmsVerification");
    public static IAnalyticsLog ReachSetpSetPasswordSuccess() => Event("Success", "ReachSetpSetPasswordSuccess");
    /// <summary>
    /// Action SignUpFailed, label from the caller, e.g. SignUpFailed("PhoneTaken") gives label
    /// PhoneTaken and value NoValue.
    /// </summary>
    public static IAnalyticsLog SignUpFailed(string label) => Event("SignUpFailed", label);
    public static IAnalyticsLog SignUpSuccess(long value) => Event("Success", "SignUpSuccess", value);
    /// <summary>
    /// Like SignUpSuccess but a separate label, so phone sign-ups are counted apart.
    /// </summary>
    public static IAnalyticsLog SignUpWithPhoneSuccess(long value) => Event("Success", "SignUpWithPhoneSuccess", value);

    private static IAnalyticsLog Event(string action, string label, long value = AnalyticsEvent.NoValue) =>
      new AnalyticsEvent(category: Category, action: action, label: label, value: value);
  }
}
