/*
 * Builds account requests against the host's /api path and parses the sign-in reply. SignIn,
 * SignUp, SignUpCheck and ValidUserIpAuth each build a URL and, where needed, a dictionary of post
 * fields, then hand both to a new ValderixRequest. They keep no state and can be called in any
 * order. SignInResponse takes the decoded reply dictionary and walks user.notify_info. It turns
 * each entry into a typed notice chosen by its "type" string, and each notice also carries the
 * first course entry from its data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
public static class APIBase
{
    /// <summary>
    /// The getter runs on every read, so each request takes ServerDef.Host as it stands at that
    /// moment.
    /// </summary>
    private static string Module
    {
        get
        {
            return ServerDef.Host + "/api";
        }
    }

    /// <summary>
    /// groupId is sent as "prefix" only when it differs from the empty string. A null groupId is
    /// not equal to "", so it is added with a null value.
    /// </summary>
    public static ValderixRequest SignIn(string account, string password, string groupId = "")
    {
        var postParams = new Dictionary<string, object>
                    {
                        { "account", account },
                        { "password", password },
                        { "app_device_info", AccountProvider.GetSignUpInfoString("DalteTo") }
                    };

        if (groupId != "")
        {
            postParams.Add("prefix", groupId);
        }

        return new ValderixRequest(Module + "/sign_in", postParams);
    }

    /// <summary>
    /// auto_assign_content is sent as the text "true" or "false" from AutoAssignContent, not as a
    /// bool.
    /// </summary>
    public static ValderixRequest SignUp(string account, string password)
    {
        var url = Module + "/sign_up";
        var postParams = new Dictionary<string, object>
                    {
                        { "account", account },
                        { "password", password },
                        { "country", AppInfo.GetCountryKey() },
                        { "sign_up_info", AccountProvider.GetSignUpInfoString("DalteTo") },
                        {"auto_assign_content", AutoAssignContent() }
                    };
        return new ValderixRequest(url, postParams);
    }

    /// <summary>
    /// Posts a single field whose name the caller chooses, so SignUpCheck("user01", "account")
    /// sends {"account": "user01"}. The URL is built from ServerDef.Host directly, so it sits under
    /// /users rather than under Module's /api.
    /// </summary>
    public static ValderixRequest SignUpCheck(string checkValue, string checkKey)
    {
        var url = ServerDef.Host + "/users/sign_up_check";
        var postParams = new Dictionary<string, object> { { checkKey, checkValue } };
        return new ValderixRequest(url, postParams, needToken: true);
    }

    /// <summary>
    /// Returns a string rather than a bool so it can go straight into post fields. It is "true"
    /// only when BuildConfig reports the China version.
    /// </summary>
    public static string AutoAssignContent()
    {
        var result = "false";
        if (Singleton<BuildConfig>.Instance.IsChinaVersion())
            result = "true";
        return result;
    }

    public static ValderixRequest ValidUserIpAuth()
    {
        return new ValderixRequest(Module + "/valid_user_ip_auth", needToken: true, isGzipType: true);
    }

    // ----------- response
    public class SignInResponse
    {
        public UserResponse User { get; }

        /// <summary>
        /// Expects a "user" key holding a dictionary. A missing key throws KeyNotFoundException,
        /// and a value of another type throws InvalidCastException.
        /// </summary>
        public SignInResponse(Dictionary<string, object> response)
        {
            User = new UserResponse((Dictionary<string, object>)response["user"]);
        }

        public class UserResponse
        {
            public IReadOnlyList<NotifyInfoResponse> NotifyInfos { get; }

            public UserResponse(Dictionary<string, object> response)
            {
                var notifyInfoRespons = (List<object>)response["notify_info"];

                // ToArray parses every notice at once, so one bad entry makes this constructor
                // throw instead of failing later when the list is enumerated.
                NotifyInfos = notifyInfoRespons.Select(notifyInfoResponse => ParseNotifyInfoResponse((Dictionary<string, object>)notifyInfoResponse)).ToArray();
            }

            /// <summary>
            /// Dispatches on the "type" string, matching it against the subclasses' TypeName
            /// constants. Any other type throws InvalidOperationException, which aborts the whole
            /// sign-in parse, so a new notice kind needs both a subclass and a case here.
            /// </summary>
            private NotifyInfoResponse ParseNotifyInfoResponse(Dictionary<string, object> response)
            {
                switch (response["type"].ToString())
                {
                    case NewSubscriptionNotifyInfoResponse.TypeName:
                        return new NewSubscriptionNotifyInfoResponse(response);
                    case UnFinishedInitMissionNotifyInfoResponse.TypeName:
                        return new UnFinishedInitMissionNotifyInfoResponse(response);
                    default:
                        throw new InvalidOperationException();
                }
            }

            public abstract class NotifyInfoResponse
            {
                public string Type { get; }

                public string Slug { get; }

                public CourseInfoResponse CourseInfo { get; }

                /// <summary>
                /// Reads data.slug and only the first element of data.course_infos. Later course
                /// entries are ignored, and an empty list throws ArgumentOutOfRangeException.
                /// </summary>
                protected NotifyInfoResponse(Dictionary<string, object> response)
                {
                    Type = response["type"].ToString();
                    var responseData = (Dictionary<string, object>)response["data"];
                    Slug = responseData["slug"].ToString();
                    var courseInfoResponses = (List<object>)responseData["course_infos"];
                    CourseInfo = new CourseInfoResponse((Dictionary<string, object>)courseInfoResponses[0]);
                }

                public class CourseInfoResponse
                {
                    public string CourseName { get; }
                    public string CourseCode { get; }
                    public string CourseIconUrl { get; }
                    public bool Joined { get; }

                    public CourseInfoResponse(Dictionary<string, object> response)
                    {
                        CourseName = response["course_name"].ToString();
                        CourseCode = response["course_code"].ToString();
                        CourseIconUrl = response["icon_url"].ToString();
                        Joined = Convert.ToBoolean(response["joined"]);
                    }
                }
            }

            public class NewSubscriptionNotifyInfoResponse : NotifyInfoResponse
            {
                public const string TypeName = "newSubscriptions";

                public string SubscriptionName { get; }

                public NewSubscriptionNotifyInfoResponse(Dictionary<string, object> response) : base(response)
                {
                    // Reads "data" again because the base constructor keeps no reference to it;
                    // "name" must sit in the same object as "slug".
                    var responseData = (Dictionary<string, object>)response["data"];
                    SubscriptionName = responseData["name"].ToString();
                }
            }

            public class UnFinishedInitMissionNotifyInfoResponse : NotifyInfoResponse
            {
                public const string TypeName = "unfinishedInitMission";

                public string MissionName { get; }

                public UnFinishedInitMissionNotifyInfoResponse(Dictionary<string, object> response) : base(response)
                {
                    var responseData = (Dictionary<string, object>)response["data"];
                    MissionName = responseData["mission_name"].ToString();
                }
            }
        }
    }
}
