/// <summary>
/// Represents mission notifications received at sign-in, each carrying a type, a slug and course
/// details. The base class stores those three values. Each subclass adds one name and is built only
/// through its static FromResponse, which first converts the nested course response with
/// CourseInfo.FromResponse. All properties are read-only after construction.
/// </summary>
public abstract class MissionNotification
{
    /// <summary>
    /// Protected, so only subclasses can create a notification.
    /// </summary>
    protected MissionNotification(string type, string slug, CourseInfo courseInfo)
    {
        Type = type;
        Slug = slug;
        Course = courseInfo;
    }

    public string Type { get; }
    public string Slug { get; }
    public CourseInfo Course { get; }

    public class CourseInfo
    {
        /// <summary>
        /// Private, so CourseInfo objects come only from FromResponse.
        /// </summary>
        private CourseInfo(string name, string code, string iconUrl, bool joined)
        {
            Name = name;
            Code = code;
            IconUrl = iconUrl;
            Joined = joined;
        }

        public string Name { get; }
        public string Code { get; }
        public string IconUrl { get; }
        public bool Joined { get; }

        /// <summary>
        /// Copies the response's course name, code, icon URL and joined flag one to one.
        /// </summary>
        public static CourseInfo FromResponse(APIBase.SignInResponse.UserResponse.NotifyInfoResponse.CourseInfoResponse courseInfoResponse)
        {
            return new CourseInfo(
                courseInfoResponse.CourseName,
                courseInfoResponse.CourseCode,
                courseInfoResponse.CourseIconUrl,
                courseInfoResponse.Joined
            );
        }
    }
}

public class NewSubscriptionMissionNotification : MissionNotification
{
    private NewSubscriptionMissionNotification(string subscriptionName, string type, string slug, CourseInfo courseInfo) : base(type, slug, courseInfo)
    {
        SubscriptionName = subscriptionName;
    }

    public string SubscriptionName { get; }

    /// <summary>
    /// Converts the nested course info first, then passes the subscription name, type and slug
    /// through unchanged.
    /// </summary>
    public static NewSubscriptionMissionNotification FromResponse(
        APIBase.SignInResponse.UserResponse.NewSubscriptionNotifyInfoResponse newSubscriptionNotifyInfoResponse)
    {
        var courseInfo = CourseInfo.FromResponse(newSubscriptionNotifyInfoResponse.CourseInfo);
        return new NewSubscriptionMissionNotification(
            newSubscriptionNotifyInfoResponse.SubscriptionName,
            newSubscriptionNotifyInfoResponse.Type,
            newSubscriptionNotifyInfoResponse.Slug,
            courseInfo
        );
    }
}

public class UnFinishedInitMissionNotification : MissionNotification
{
    /// <summary>
    /// Private, so FromResponse is the only way to construct one.
    /// </summary>
    private UnFinishedInitMissionNotification(string missionName, string type, string slug, CourseInfo courseInfo) : base(type, slug, courseInfo)
    {
        MissionName = missionName;
    }

    public string MissionName { get; }
    /// <summary>
    /// Same mapping as the subscription variant, with the mission name as the extra field.
    /// </summary>
    public static UnFinishedInitMissionNotification FromResponse(
        APIBase.SignInResponse.UserResponse.UnFinishedInitMissionNotifyInfoResponse unFinishedInitMissionNotifyInfoResponse)
    {
        var courseInfo = CourseInfo.FromResponse(unFinishedInitMissionNotifyInfoResponse.CourseInfo);
        return new UnFinishedInitMissionNotification(
            unFinishedInitMissionNotifyInfoResponse.MissionName,
            unFinishedInitMissionNotifyInfoResponse.Type,
            unFinishedInitMissionNotifyInfoResponse.Slug,
            courseInfo
        );
    }
}
