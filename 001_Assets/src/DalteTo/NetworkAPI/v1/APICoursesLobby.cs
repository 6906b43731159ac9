/*
 * Builds course-lobby requests under /api/courses_lobby for listing courses, reading one course's
 * info and enrolling by course code. Each call returns a new ValderixRequest with the token and
 * gzip flags set.
 */
using System.Collections.Generic;

public class APICoursesLobby
{
    // module name : courses_lobby
    private static string Module
    {
        get
        {
            return ServerDef.Host + "/api/courses_lobby";
        }
    }

    public static ValderixRequest GetCourses(string category = null)
    {
        var url = Module + "/courses";
        Dictionary<string, object> postData = null;
        // With no category the post data stays null; otherwise it holds just that category.
        if (category != null)
        {
            postData = new Dictionary<string, object>
                       {
                           { "category", category }
                       };
        }
        return new ValderixRequest(url, postData, needToken: true, isGzipType: true);
    }

    public static ValderixRequest GetCourseInfo(string courseCode)
    {
        return new ValderixRequest(Module + "/course_info/" + courseCode, needToken: true, isGzipType: true);
    }

    /// <summary>
    /// All three keys are always sent. Omitted series and campaign values go as empty strings
    /// rather than being left out.
    /// </summary>
    public static ValderixRequest EnrollCourse(string courseCode, string seriesCode = "", string campaignRewards = "")
    {
        var url = Module + "/enroll_course";
        var postData = new Dictionary<string, object>
                       {
                           { "course_code", courseCode },
                           { "series_code", seriesCode },
                           { "campaign_rewards", campaignRewards }
                       };
        return new ValderixRequest(url, postData, needToken: true, isGzipType: true);
    }
}
