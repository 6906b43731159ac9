/*
 * Static factories build tutorial analytics events, each a new AnalyticsEvent carrying only a
 * fixed string value. The Exp variants return the same strings with a "t_" prefix, except the
 * attack one, which uses "t_answer_complete_".
 */
using Valderix.Analytics;

namespace Valderix.AnalyticsEvents
{
  public static class TutorialEvents
  {
    public static IAnalyticsLog TutorialBegin()
    {
      return new AnalyticsEvent(value: "新手教學_開始");
    }

    public static IAnalyticsLog TutorialCompleteMainMenu()
    {
      return new AnalyticsEvent(value: "新手教學_主選單教學完成");
    }

    public static IAnalyticsLog TutorialCompleteAttack()
    {
      return new AnalyticsEvent(value: "新手教學_答題教學完成");
    }

    public static IAnalyticsLog TutorialBeginExp()
    {
      return new AnalyticsEvent(value: "t_新手教學_開始");
    }

    public static IAnalyticsLog TutorialCompleteMainMenuExp()
    {
      return new AnalyticsEvent(value: "t_新手教學_主選單教學完成");
    }

    public static IAnalyticsLog TutorialCompleteAttackExp()
    {
      return new AnalyticsEvent(value: "t_answer_complete_新手教學_答題教學完成");
    }
  }
}
