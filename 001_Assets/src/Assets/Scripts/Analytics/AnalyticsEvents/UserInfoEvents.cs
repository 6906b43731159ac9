/*
 * Static factories build user-info analytics events. Each event pairs the shared category with an
 * action word, "Click" or "Success", and one of the label constants below. The email-verification
 * events also put the user id in the numeric value, while the join-class events send no value.
 * Each call returns a new event and keeps no state.
 */
using Valderix.Analytics;

namespace Valderix.AnalyticsEvents
{
  public static class UserInfoEvents
  {
    /// <summary>
    /// Category shared by every event in this class, so changing it regroups all of them at once in
    /// the reported data.
    /// </summary>
    private const string Category = "UserInfo";
    /// <summary>
    /// Label strings reported with each event. Editing one makes later events report under a
    /// different label than events already logged.
    /// </summary>
    private const string LabelJoinClass = "JoinClass";
    private const string LabelJoinClassSuccess = "JoinClassSuccess";
    private const string LabelJoinClassFailure = "JoinClassFailure";
    private const string LabelSubmitEmailVerify = "SubmitEmailVerify";
    private const string LabelResendEmailVerification = "ResendEmailVerification";
    private const string LabelDoEmailVerify = "DoEmailVerify";
    private const string LabelVerifyEmailSuccess = "VerifyEmailSuccess";
    private const string LabelVerifyEmailFailure = "VerifyEmailFailure";


    public static IAnalyticsLog ClickJoinClass()
    {
      return new AnalyticsEvent(
        category: Category,
        action: "Click",
        label: LabelJoinClass);
    }

    public static IAnalyticsLog JoinClassSuccess()
    {
      return new AnalyticsEvent(
        category: Category,
        action: "Success",
        label: LabelJoinClassSuccess);
    }

    public static IAnalyticsLog JoinClassFailure()
    {
      return new AnalyticsEvent(
        category: Category,
        action: "Click",
        label: LabelJoinClassFailure);
    }

    /// <summary>
    /// The user id goes in the value slot so a report can tie the event to one account; for
    /// example, user 42 is logged with value 42.
    /// </summary>
    public static IAnalyticsLog ClickSubmitEmailVerify(long userId)
    {
      return new AnalyticsEvent(
        category: Category,
        action: "Click",
        label: LabelSubmitEmailVerify,
        value: userId);
    }

    public static IAnalyticsLog ClickVerifyEmail(long userId)
    {
      return new AnalyticsEvent(
        category: Category,
        action: "Click",
        label: LabelDoEmailVerify,
        value: userId);
    }

    public static IAnalyticsLog ClickResendEmailVerification(long userId)
    {
      return new AnalyticsEvent(
        category: Category,
        action: "Click",
        label: LabelResendEmailVerification,
        value: userId);
    }

    public static IAnalyticsLog VerifyEmailSuccess(long userId)
    {
      return new AnalyticsEvent(
        category: Category,
        action: "Success",
        label: LabelVerifyEmailSuccess,
        value: userId);
    }

    public static IAnalyticsLog VerifyEmailFailure(long userId)
    {
      return new AnalyticsEvent(
        category: Category,
        action: "Success",
        label: LabelVerifyEmailFailure,
        value: userId);
    }
  }
}
