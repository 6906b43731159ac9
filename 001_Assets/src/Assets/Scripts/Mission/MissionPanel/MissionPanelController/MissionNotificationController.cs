/*
 * Shows the current user's pending mission notifications one at a time. When the player chooses to
 * enter a course, it marks that notification read and switches or enrolls them into the course.
 * Each notification becomes a panel view whose two buttons complete a UniTaskCompletionSource, so
 * the loop waits for the player's choice before showing the next one. Only the first "enter
 * course" choice is acted on, and the loop stops there. The loading modal is hidden while panels
 * are shown and shown again when the sequence ends.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

public class MissionNotificationController : MonoBehaviour
{
    /// <summary>
    /// Placeholders in the localized templates, replaced with values from the notification.
    /// </summary>
    private const string LocParamPackageName = "{PackageName}";
    private const string LocParamMissionName = "{MissionName}";
    private const string LocParamCourseName = "{CourseName}";

    /// <summary>
    /// Panel assigned in the Inspector; it displays each notification and is hidden by both button
    /// callbacks.
    /// </summary>
    [SerializeField] private MissionNotificationPanel missionNotificationPanel;

    /// <summary>
    /// Does nothing when the user has no mission notifications. Skipped notifications are not
    /// marked read; only the one that led into a course is. The loading modal is shown again after
    /// the loop whether or not a course was entered.
    /// </summary>
    public async UniTask CheckAndShowMissionNotifications()
    {
        if (Singleton<UserManager>.Instance.currentUser.HasMissionNotification)
        {
            Singleton<ModalFactory>.Instance.HideLoadingModal();
            
            IReadOnlyList<MissionNotification> missionNotifications = Singleton<UserManager>.Instance.currentUser.MissionNotifications;
            foreach (MissionNotification missionNotification in missionNotifications)
            {
                UserDecisionResult result = await ShowMissionNotification(missionNotification);
                
                if (result.IsEnterCourse)
                {
                    Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes, string.Empty);
                    await MarkMissionNotificationRead(result.Slug);
                    await EnterCourse(result.CourseInfo);
                    break;
                }
            }
            
            Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes, string.Empty);
        }
    }

    /// <summary>
    /// Picks the view by notification subtype; any other subtype is skipped without showing
    /// anything.
    /// </summary>
    private async UniTask<UserDecisionResult> ShowMissionNotification(MissionNotification missionNotification)
    {
        switch (missionNotification)
        {
            case NewSubscriptionMissionNotification newSubscriptionMissionNotification:
                return await ShowNewSubscriptionNotification(newSubscriptionMissionNotification);
            case UnFinishedInitMissionNotification unFinishedInitMissionNotification:
                return await ShowUnFinishedInitMissionNotification(unFinishedInitMissionNotification);
        }

        return UserDecisionResult.Skip();
    }

    /// <summary>
    /// The returned task completes only when the player presses one of the panel's buttons, and
    /// TrySetResult ignores any press after the first. Both the package and course placeholders are
    /// filled into the template.
    /// </summary>
    private UniTask<UserDecisionResult> ShowNewSubscriptionNotification(NewSubscriptionMissionNotification newSubscriptionMissionNotification)
    {
        var onCompletionSource= new UniTaskCompletionSource<UserDecisionResult>();
        string languageCode = Singleton<LanguageLoader>.Instance.CurrentLanguageCode;

        string content = I2.Loc.ScriptLocalization.Get("MissionNotification/Content/MissionGet")
            .Replace(LocParamPackageName, newSubscriptionMissionNotification.SubscriptionName)
            .Replace(LocParamCourseName, newSubscriptionMissionNotification.Course.Name);

        missionNotificationPanel.ShowNotification(new MissionNotificationPanel.ViewData
        {
            Title = I2.Loc.ScriptLocalization.Get("MissionNotification/Title/NewMission"),
            Content = content,
            CourseIconUrl =  newSubscriptionMissionNotification.Course.IconUrl,
            CourseName = newSubscriptionMissionNotification.Course.Name,
            LanguageCode = languageCode,
            OnEnterCourse = ()=>
            {
                missionNotificationPanel.Hide();
                onCompletionSource.TrySetResult(UserDecisionResult.EnterCourse(newSubscriptionMissionNotification.Slug, newSubscriptionMissionNotification.Course));
            },
            OnEnterLater = ()=>
            {
                missionNotificationPanel.Hide();
                onCompletionSource.TrySetResult(UserDecisionResult.Skip());
            }
        });
        return onCompletionSource.Task;
    }

    /// <summary>
    /// Same flow as the subscription view, with only the mission name placeholder filled in.
    /// </summary>
    private UniTask<UserDecisionResult> ShowUnFinishedInitMissionNotification(UnFinishedInitMissionNotification unFinishedInitMissionNotification)
    {
        var onCompletionSource= new UniTaskCompletionSource<UserDecisionResult>();
        string languageCode = Singleton<LanguageLoader>.Instance.CurrentLanguageCode;
        string content = I2.Loc.ScriptLocalization.Get("MissionNotification/Content/MissionInstruction")
            .Replace(LocParamMissionName, unFinishedInitMissionNotification.MissionName);

        missionNotificationPanel.ShowNotification(new MissionNotificationPanel.ViewData
        {
            Title = I2.Loc.ScriptLocalization.Get("MissionNotification/Title/UnfinishedMission"),
            Content = content,
            CourseIconUrl =  unFinishedInitMissionNotification.Course.IconUrl,
            CourseName =  unFinishedInitMissionNotification.Course.Name,
            LanguageCode = languageCode,
            OnEnterCourse = () =>
            {
                missionNotificationPanel.Hide();
                onCompletionSource.TrySetResult(UserDecisionResult.EnterCourse(unFinishedInitMissionNotification.Slug, unFinishedInitMissionNotification.Course));
            },
            OnEnterLater = () =>
            {
                missionNotificationPanel.Hide();
                onCompletionSource.TrySetResult(UserDecisionResult.Skip());
            }
        });
        return onCompletionSource.Task;
    }
    
    /// <summary>
    /// Sends the single slug as a one-element list.
    /// </summary>
    private static async UniTask MarkMissionNotificationRead(string slug)
    {
        await Singleton<RequestManager>.Instance.DoQueryAsync(
            APIUsers.NotificationsRead(new List<string> { slug }), 
            BestHTTP.HTTPMethods.Post
        );
    }

    /// <summary>
    /// Joined courses are looked up by code among the user's courses and switched to; others are
    /// enrolled by code. Sign-in and then the course list refresh follow in both cases.
    /// </summary>
    private static async UniTask EnterCourse(MissionNotification.CourseInfo courseInfo)
    {
        if (courseInfo.Joined)
        {
            Course course = Singleton<CourseManager>.Instance.GetMyCourse(courseInfo.Code);
            await Singleton<CourseManager>.Instance.SwitchCourse(course.id);
        }
        else
        {
            await Singleton<CourseManager>.Instance.EnrollCourseByCode(courseInfo.Code);
        }
        
        await Singleton<AccountProviderManager>.Instance.AutoSignIn();
        await Singleton<CourseManager>.Instance.UpdateCoursesFromServer();
    }
    
    /// <summary>
    /// The player's answer to one notification. Skip carries an empty slug and a null course, so
    /// the caller reads Slug and CourseInfo only when IsEnterCourse is true.
    /// </summary>
    private class UserDecisionResult
    {
        public bool IsEnterCourse { get; }
        public string Slug { get; }
        public MissionNotification.CourseInfo CourseInfo { get; }

        private UserDecisionResult(
            bool isEnterCourse,
            string slug,
            MissionNotification.CourseInfo courseInfo
        )
        {
            IsEnterCourse = isEnterCourse;
            Slug = slug;
            CourseInfo = courseInfo;
        }

        public static UserDecisionResult EnterCourse(string slug, MissionNotification.CourseInfo courseInfo)
        {
            return new UserDecisionResult(true, slug, courseInfo);
        }

        public static UserDecisionResult Skip()
        {
            return new UserDecisionResult(false, string.Empty, null);
        }
    }
}
