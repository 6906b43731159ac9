/*
 * Main-menu tutorial that adds only a method logging two completion analytics events; step
 * handling comes from Tutorial.
 */
using Valderix;
using AnalyticsEvents = Valderix.AnalyticsEvents;

public class TutorialMainMenu : Tutorial
{
    #region Analytics

    public void LogTutorialMainMenuFinished()
    {
        Singleton<AnalyticsManager>.Instance.Log(AnalyticsEvents.TutorialEvents.TutorialCompleteMainMenu());
        Singleton<AnalyticsManager>.Instance.Log(AnalyticsEvents.TutorialEvents.TutorialCompleteMainMenuExp());
    }

    #endregion
}
