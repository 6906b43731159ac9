/*
 * Keeps the course lists fetched from the server and decides which course is current. Server
 * responses pass through ParseResult, which rebuilds the raw public and own lists, merges them
 * into _allCourses, filters them against per-country code lists, and then picks CurrentCourse from
 * the current game character's course_id. Getter methods hand out the filtered lists. Join, enroll
 * and switch methods post requests and turn the known already-joined errors into a switch. Most
 * methods that read CurrentCourse expect ParseResult to have set it first, and only FilterCourses
 * rebuilds the public and own filtered lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using Valderix.Exceptions;
using UniRx.Async;
using Models.Courses.Parameter;
using TMPro;
using UnityEngine;
using I2.Loc;

public class CourseManager : Singleton<CourseManager>
{
    /// <summary>
    /// Sentinel count that makes the getters return the whole stored list instead of a trimmed
    /// copy.
    /// </summary>
    private const int FetchAll = -1;
    /// <summary>
    /// Eviction starts only when the cache already holds more than this many icons: adding at 30
    /// gives 31, and adding at 31 removes one first, so the cache settles at 31 entries.
    /// </summary>
    private const int MaxIconsCached = 30;
    /// <summary>
    /// Server error codes that HandleAlreadyJoined treats as already enrolled rather than as
    /// failures.
    /// </summary>
    private const string ErrCodeAlreadyJoined = "ENROLL_COURSE005";
    private const string ErrCodeAlreadyJoinedIntCourse = "JOIN_INTEGRATED_COURSE001";
    private const string SpriteDefaultCourseIcon = "Images/CourseLobby/default_course";

    /// <summary>
    /// Maps region names to numeric course categories. GetCurrentCourseCategory reads it by value
    /// and SwitchToCurrentCourse reads it by name, with names that are not keys falling back to 0.
    /// </summary>
    private static readonly Dictionary<string, int> CourseCategory = new Dictionary<string, int>
    {
        {"Global", 0},
        {"Malaysia", 1},
        {"HongKong", 4}
    };

    /// <summary>
    /// Raw lists as parsed from the server, replaced wholesale on each ParseResult; the filtered
    /// lists are derived from them.
    /// </summary>
    private List<Course> _publicCourses = new List<Course>();
    private List<Course> _myCourses = new List<Course>();
    /// <summary>
    /// Union of public and own courses, used only to look up a course by id for its icon.
    /// </summary>
    private readonly List<Course> _allCourses = new List<Course>();
    
    /// <summary>
    /// Whitelist per BuildConfig country: only public courses whose code is listed are shown.
    /// </summary>
    private readonly Dictionary<string, List<string>> _visibleCourseCodes = new Dictionary<string, List<string>>
    {
        // Global
        { "Global", new List<string>() { "GY4LFDN6", "TMGQOQS7", "9E4U0N4D", "8U63JLUD", "V4JG2ITW", "M8BY9Z5G" } },
        
        // China
        { "China", new List<string>() { "VSQCBOHV", "FUSL8TGQ", "79P8F2LX", "hzkj" } }   
    };

    /// <summary>
    /// Blacklist per BuildConfig country: own courses with these codes are hidden, and a current
    /// course with one of them is swapped out in UpdateCurrentCourse.
    /// </summary>
    private readonly Dictionary<string, List<string>> _invisibleCourseCodes = new Dictionary<string, List<string>>
    {
        // Global
        { "Global", new List<string>() { "0Q1VMEUG", "FFA3OMMD" } },
        // China
        { "China", new List<string>() { "KH1MIAXC" } } 
    };

    /// <summary>
    /// Replaces the whitelist for the current country and re-filters at once. FilterCourses reads
    /// both maps, so the country must already have an entry in the invisible map or the dictionary
    /// indexer throws.
    /// </summary>
    public void SetVisibleCourseCodes(List<string> codes)
    {
        _visibleCourseCodes[BuildConfig.Instance.Country] = codes;
        FilterCourses();
    }

    /// <summary>
    /// Replaces the blacklist for the current country and re-filters; the country also needs a
    /// visible-list entry for FilterCourses to succeed.
    /// </summary>
    public void SetInvisibleCourseCodes(List<string> codes)
    {
        _invisibleCourseCodes[BuildConfig.Instance.Country] = codes;
        FilterCourses();
    }

    private List<Course> _filteredPublicCourses = new List<Course>();
    private List<Course> _filteredMyCourses = new List<Course>();
    private List<Course> _filteredFreeCourses = new List<Course>();
    /// <summary>
    /// Icon cache keyed by course id; only downloaded sprites are stored, never the default
    /// fallback.
    /// </summary>
    private readonly Dictionary<int, Sprite> _courseIconsMap = new Dictionary<int, Sprite>();

    public Course CurrentCourse { get; private set; }

    /// <summary>
    /// Reverse lookup of CourseCategory by the current course's category number. For example, 4
    /// gives "HongKong" and 2 gives an empty string. CurrentCourse must be set.
    /// </summary>
    public string GetCurrentCourseCategory()
    {
        foreach (var kv in CourseCategory)
        {
            if(CurrentCourse.category == kv.Value)
                return kv.Key;
        }

        return string.Empty;
    }

    public List<Course> GetPublicCourses(int count = FetchAll)
    {
        // Re-sorts the stored list by order, then id, on every call. With FetchAll the stored list
        // itself is returned, so changes made by callers alter the manager's state.
        _filteredPublicCourses = _filteredPublicCourses.OrderBy(c => c.order).ThenBy(c => c.id).ToList();

        if (count != FetchAll)
        {
            return _filteredPublicCourses.Take(count).ToList();
        }

        return _filteredPublicCourses;
    }

    public List<Course> GetMyCourses(int count = FetchAll)
    {
        _filteredMyCourses = _filteredMyCourses.OrderBy(c => c.order).ThenBy(c => c.id).ToList();
        // Runs after sorting, so the current course ends up first whatever its order value, and
        // Take(count) then includes it: GetMyCourses(1) yields the current course when it is
        // visible.
        MoveCurrentCourseToFirst();

        if (count != FetchAll)
        {
            return _filteredMyCourses.Take(count).ToList();
        }

        return _filteredMyCourses;
    }

    public Course GetMyCourse(string courseCode)
    {
        return _filteredMyCourses.FirstOrDefault(c => c.course_code == courseCode);
    }

    /// <summary>
    /// Unlike the other getters, this list is returned without re-sorting.
    /// </summary>
    public List<Course> GetFreeCourses(int count = FetchAll)
    {
        if (count != FetchAll)
        {
            return _filteredFreeCourses.Take(count).ToList();
        }

        return _filteredFreeCourses;
    }

    public async UniTask<Sprite> GetCourseIcon(int courseId)
    {
        // A cache hit skips both the course lookup and the network.
        _courseIconsMap.TryGetValue(courseId, out var currentSprite);
        if (currentSprite != null)
            return currentSprite;

        var course = GetCourseById(courseId);

        // Unknown ids and courses without an icon URL, including the literal text "null", give a
        // null sprite rather than the default one.
        if (course == null)
            return null;
        if (string.IsNullOrEmpty(course.icon_url) || course.icon_url == "null")
            return null;
        try
        {
            currentSprite = await ImageUtil.GetSpriteFromUrl(course.icon_url);
            AddIconSprite(courseId, currentSprite);
            return currentSprite;
        }
        catch
        {
            // Any download failure falls back to the bundled default icon; since that icon is not
            // cached, the next call tries the URL again.
            return (Sprite)ResourcesManager.Instance.GetResources(SpriteDefaultCourseIcon, typeof(Sprite));
        }
    }

    /// <summary>
    /// Guard for callers that need a selected course; throws NoSelectedCourseException while
    /// CurrentCourse is null.
    /// </summary>
    public void CourseCheck()
    {
       if(CurrentCourse == null)
           throw new NoSelectedCourseException();
    }

    public async UniTask RefreshCurrentCourseParameter()
    {
        var response = await RequestManager.Instance.DoQueryAsync(APICourses.Parameter(), HTTPMethods.Post);
        
        // The parsed parameters are dropped when no course is current.
        ParseCourseParameter(response.GetJsonData());
    }

    /// <summary>
    /// Needs CurrentCourse with parameters loaded. Audio is awaited, but the video download is
    /// started without waiting, and then the contest panel is started or closed according to
    /// IsContest.
    /// </summary>
    public async UniTask RefreshCurrentCourseSetting()
    {
        await RefreshCurrentCourseAudio();
        RefreshCurrentCourseVideo();
        if(CurrentCourse.IsContest)
        {
            EsportActionManager.Instance.StartCheckContestState();
            EsportActionManager.Instance.UpdateEsportPanelData();
        }
        else
        {
            EsportActionManager.Instance.CloseEsportPanel();
        }
    }

    public async UniTask SwitchToCurrentCourse()
    {
        try
        {
            var request = APICoursesLobby.GetCourses(GetCoursesCategory());
            // Region name mapped to a category number, with 0 for names not in CourseCategory. For
            // example, "Taiwan" requests the "global" list but matches category 0 here.
            var region = CourseCategory.ContainsKey(PreferenceManager.Region) ? CourseCategory[PreferenceManager.Region] : 0;
            var response = await RequestManager.Instance.DoQueryAsync(request, HTTPMethods.Post);
            // Parsing sets CurrentCourse and the filtered lists, which JoinRandomCourse then
            // reads.
            await ParseResult(response.GetJsonData());
            await JoinRandomCourse(region);
            await MapSceneManager.Instance.ReloadScene();
            ModalFactory.Instance.HideLoadingModal();
        }
        catch(Exception)
        {
            // Any failure in fetch, join or reload sends the user to the course lobby with a
            // prompt to pick a course.
            ModalFactory.Instance.HideLoadingModal();
            ScenesController.Instance.SwitchScreen("MainMenu", "CourseLobby", false);
            ModalFactory.Instance.ShowMessage(ScriptLocalization.Get("CourseLobby/SelectCourse"), TextAlignmentOptions.Center);
        }

    }

    /// <summary>
    /// Chooses deterministically: it switches to the first visible own course in the region, and
    /// failing that it enrolls in the last free course in the region, with empty extra arguments.
    /// </summary>
    public async UniTask JoinRandomCourse(int region)
    {
        ValderixRequest request = null;
        var firstMyCourse = _filteredMyCourses.FirstOrDefault(c => c.category == region);

        if (firstMyCourse == null)
        {
            var firstFreeCourse = _filteredFreeCourses.LastOrDefault(c => c.category == region);
            if (firstFreeCourse != null)
                request = APICoursesLobby.EnrollCourse(firstFreeCourse.course_code, "", "");
        }
        else
            request = APICourses.SwitchCourse(firstMyCourse.id);
        
        await RequestManager.Instance.DoQueryAsync(request, HTTPMethods.Post);
    }
    
    public async UniTask SwitchToNewestCourse()
    {
        await UpdateCoursesFromServer();
        
        // Newest means the highest id among all own courses, hidden ones included, since
        // _myCourses is unfiltered. A failed refresh is only shown as a tip, so the previous list
        // is used.
        await SwitchCourse(_myCourses.OrderBy(c => c.id).Last().id);
    }
    
    public async UniTask UpdateCoursesFromServer()
    {
        try
        {
            var request = APICoursesLobby.GetCourses(GetCoursesCategory());
            var response = await RequestManager.Instance.DoQueryAsync(request, HTTPMethods.Post);
            await ParseResult(response.GetJsonData());
        }
        catch (Exception e)
        {
            ModalFactory.Instance.ShowTip(e.Message, null, null, TextAlignmentOptions.TopLeft);
        }
    }

    /// <summary>
    /// Returns the API category string for the preferred region, or null for the China build and
    /// for regions not listed; "Taiwan" maps to "global".
    /// </summary>
    public static string GetCoursesCategory()
    {
        if (BuildConfig.Instance.IsChinaVersion())
            return null;

        switch (PreferenceManager.Region)
        {
            case "Malaysia":
                return "malaysia";
            case "Taiwan":
                return "global";
            case "HongKong":
                return "hk";
        }

        return null;
    }
    
    public async UniTask EnrollCourseByCode(string code)
    {
        // Routed through JoinCourse so that an already-enrolled error turns into a switch to that
        // course.
        await JoinCourse(APICoursesLobby.EnrollCourse(code, "", ""), code);
    }

    /// <summary>
    /// Errors are shown as a tip and swallowed, so awaiting callers carry on either way.
    /// </summary>
    public async UniTask SwitchCourse(int id)
    {
        try
        {
            var request = APICourses.SwitchCourse(id);
            await RequestManager.Instance.DoQueryAsync(request, HTTPMethods.Post);
        }
        catch (Exception error)
        {
            ModalFactory.Instance.ShowTip(error.Message, null, null, TextAlignmentOptions.TopLeft);
        }
    }
    
    /// <summary>
    /// Checks the filtered own list, so a course hidden by the blacklist counts as not enrolled. As
    /// a side effect it re-sorts that list and moves the current course first.
    /// </summary>
    public static bool IsEnrolled(int courseId)
    {
        return Instance.GetMyCourses().FirstOrDefault(c => c.id == courseId) != null;
    }
    
    public async UniTask<Course> GetCourseInfo(string code)
    {
        var request = APICoursesLobby.GetCourseInfo(code);
        var response = await RequestManager.Instance.DoQueryAsync(request, HTTPMethods.Post);
        return ParseCourseFromResponse(response);
    }

    public void ForceToCourseLobby()
    {
        // Clearing the course makes CourseCheck throw until a course is chosen again.
        CurrentCourse = null;
        ScenesController.Instance.SwitchScreen("MainMenu", "CourseLobby", false);
    }

    /// <summary>
    /// A whitelist keeps only the listed codes and a blacklist drops them, so an empty list yields
    /// nothing as a whitelist and everything as a blacklist.
    /// </summary>
    private static List<Course> GetFilteredCourses(IEnumerable<Course> courses, ICollection<string> filterCourseCodeList, bool isWhiteList = true)
    {
        return isWhiteList
            ? courses.Where(c => filterCourseCodeList.Contains(c.course_code)).ToList()
            : courses.Where(c => !filterCourseCodeList.Contains(c.course_code)).ToList();
    }

    /// <summary>
    /// Public courses go through the visible whitelist and own courses through the invisible
    /// blacklist, both keyed by BuildConfig country; _filteredFreeCourses is not touched here.
    /// </summary>
    private void FilterCourses()
    {
        _filteredPublicCourses = GetFilteredCourses(_publicCourses, _visibleCourseCodes[BuildConfig.Instance.Country]);
        _filteredMyCourses = GetFilteredCourses(_myCourses, _invisibleCourseCodes[BuildConfig.Instance.Country], false);
    }

    private async UniTask RefreshCurrentCourseAudio()
    {
        // Downloads course audio when the parameters have some; otherwise clears any audio left
        // from a previous course.
        if (CurrentCourse.parameter.Audios.HasAudio)
        {
            await AudioManager.Instance.DownloadCourseAudio();
        }
        else
        {
            AudioManager.Instance.ResetAllCourseAudio();
        }
    }

    private void RefreshCurrentCourseVideo()
    {
        CourseVideoManager.Instance.DownloadCourseVideo();
    }
    #region Parse Response
    /// <summary>
    /// Order matters: _allCourses and the filtered lists must be rebuilt before
    /// UpdateCurrentCourse, which reads _filteredMyCourses. The response must contain both list
    /// keys.
    /// </summary>
    private async UniTask ParseResult(Dictionary<string, object> data)
    {
        _publicCourses = ParseJsonToCourses(data["public_courses"]);
        _myCourses = ParseJsonToCourses(data["own_courses"]);
        UpdaterAllCourses();
        FilterCourses();
        await UpdateCurrentCourse();
    }

    private void ParseCourseParameter(Dictionary<string, object> jsonData)
    {
        if (CurrentCourse == null)
            return;

        var currentCourseParameter = CourseParameter.FromParameterResponse(new APICourses.ParameterResponse(jsonData));
        CurrentCourse.parameter = currentCourseParameter;
    }

    private async UniTask UpdateCurrentCourse()
    {
        // Starts from null, so a course missing from the new list leaves no course selected.
        CurrentCourse = null;
        var currentCourse = UserManager.Instance.HasCurrentGc() ? _myCourses.FirstOrDefault(c => c.id == UserManager.Instance.CurrentGc().course_id) : null;
        if (currentCourse != null)
        {
            // A current course on the blacklist is replaced by a random visible own course,
            // followed by a fresh sign-in. With no visible own course, CurrentCourse stays null.
            if (_invisibleCourseCodes[BuildConfig.Instance.Country].Contains(currentCourse.course_code))
            {
                if (_filteredMyCourses.Count == 0)
                    return;

                var randomSwitchCourse = _filteredMyCourses[new System.Random().Next(_filteredMyCourses.Count)];
                await SwitchCourse(randomSwitchCourse.id);
                await AccountProviderManager.Instance.AutoSignIn();
                CurrentCourse = randomSwitchCourse;
            }
            else
                CurrentCourse = currentCourse;
        }
    }

    private List<Course> ParseJsonToCourses(object data)
    {
        // A null value gives an empty list; otherwise each entry is parsed and the result is
        // sorted by order, then id.
        var courses = (List<dynamic>)data;
        if (courses == null)
            return new List<Course>();

        return courses.Select(c => c as Dictionary<string, object>).Select(c => ParseCourse(c)).OrderBy(c => c.order)
            .ThenBy(c => c.id).ToList();
    }

    private Course ParseCourseFromResponse(ServerResponse response)
    {
        return ParseCourse(response.GetJsonData());
    }

    private Course ParseCourse(Dictionary<string, dynamic> data)
    {
        // Keys id, is_public, language, school_id, course_code, course_name, description,
        // icon_url, intro_video_url and category must be present. A null school_id becomes an
        // empty string, and a missing position sorts the course last through int.MaxValue.
        var course = new Course
        {
            id = Convert.ToInt32(data["id"]),
            is_public = Convert.ToBoolean(data["is_public"]),
            language = data["language"].ToString(),
            school_id = data["school_id"] == null ? "" : data["school_id"].ToString(),
            course_code = data["course_code"].ToString(),
            course_name = data["course_name"].ToString(),
            description = data["description"].ToString(),
            order = data.ContainsKey("position") ? Convert.ToInt32(data["position"]) : int.MaxValue
        };
        var iconUrl = data["icon_url"]["url"];
        // A null icon URL is stored as an empty string, which GetCourseIcon treats as no icon.
        course.icon_url = iconUrl == null ? "" : iconUrl.ToString();
        var introVideoUrl = data["intro_video_url"]["url"];
        // Category arrives as text: "4" becomes 4, while anything non-numeric becomes 0.
        if (!int.TryParse(data[key: "category"].ToString(), out course.category))
        {
            course.category = 0;
        }
        return course;
    }
    #endregion

    private async UniTask JoinCourse(ValderixRequest joinCourseRequest, string courseCode = "")
    {
        try
        {
            await RequestManager.Instance.DoQueryAsync(joinCourseRequest, HTTPMethods.Post);
        }
        catch (Exception e)
        {
            await HandleAlreadyJoined(courseCode, e);
        }
    }

    /// <summary>
    /// Recovers only from the two already-joined codes, by switching to the matching visible own
    /// course and signing in again. The lookup uses the cached filtered list, so a course not yet
    /// fetched is not found. Other errors, or no match, are shown as a tip and rethrown.
    /// </summary>
    private async UniTask HandleAlreadyJoined(string courseCode, Exception exception)
    {
        var eroResult = exception as ResponseHasErrorException;
        if (eroResult != null)
        {
            if (eroResult.ErrorCode != ErrCodeAlreadyJoined &&
                eroResult.ErrorCode != ErrCodeAlreadyJoinedIntCourse)
            {
                ModalFactory.Instance.ShowTip(eroResult.Message, null, null, TextAlignmentOptions.TopLeft);
                throw eroResult;
            }

            var myCourse = GetMyCourse(courseCode);

            if (myCourse == null)
            {
                ModalFactory.Instance.ShowTip(eroResult.Message, null, null, TextAlignmentOptions.TopLeft);
                throw eroResult;
            }

            await SwitchCourse(myCourse.id);
            await AccountProviderManager.Instance.AutoSignIn();
        }
        else
        {
            ModalFactory.Instance.ShowTip(exception.Message, null, null, TextAlignmentOptions.TopLeft);
            throw exception;
        }

    }

    private Course GetCourseById(int courseId)
    {
        return _allCourses.FirstOrDefault(c => c.id == courseId);
    }

    /// <summary>
    /// Ids already cached are left untouched. When over the limit, one entry is removed before
    /// adding: whichever the dictionary enumerates first.
    /// </summary>
    private void AddIconSprite(int courseId, Sprite sprite)
    {
        if (_courseIconsMap.ContainsKey(courseId))
            return;

        if(_courseIconsMap.Count > MaxIconsCached)
        {
            _courseIconsMap.Remove(_courseIconsMap.FirstOrDefault().Key);
        }
        _courseIconsMap.Add(courseId, sprite);
    }

    /// <summary>
    /// Public courses are added first, so GetCourseById returns the public copy of a course that
    /// appears in both lists.
    /// </summary>
    private void UpdaterAllCourses()
    {
        _allCourses.Clear();
        _allCourses.AddRange(_publicCourses);
        _allCourses.AddRange(_myCourses);
    }

    private bool IsCurrentCourse(Course course)
    {
        return CurrentCourse != null && course.id == CurrentCourse.id;
    }
    

    /// <summary>
    /// Moves the current course to the front, e.g. [A, B, C] with C current becomes [C, A, B]. Does
    /// nothing when the current course is not in the filtered list.
    /// </summary>
    private void MoveCurrentCourseToFirst()
    {
        var course = _filteredMyCourses.FirstOrDefault(IsCurrentCourse);

        if (course == null)
            return;

        _filteredMyCourses.Remove(course);
        _filteredMyCourses.Insert(0, course);
    }
}
