/*
 * Builds the course-switch and course-parameter requests and parses the parameter reply.
 * SwitchCourse puts the course id in the path under /api/courses, and Parameter issues a gzip GET
 * under /api/v2. ParameterResponse splits the reply into parts, each parsing its own dictionary in
 * its constructor, so a malformed reply throws before the object exists. ConfigResponse holds the
 * feature flags and an optional time window. AudiosResponse and VideosResponse hold name-to-URL
 * media lists, and ContestSpecialRuleResponse holds optional contest rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class APICourses
{
    // module name : courses
    private static string Module
    {
        get
        {
            return ServerDef.Host + "/api/courses";
        }
    }

    // module name : v2
    private static string ModuleV2
    {
        get
        {
            return ServerDef.Host + "/api/v2";
        }
    }

    /// <summary>
    /// The int id is formatted into the path, so SwitchCourse(42) targets
    /// /api/courses/switch_course/42; no post fields are sent.
    /// </summary>
    public static ValderixRequest SwitchCourse(int courseId)
    {
        return new ValderixRequest(Module + "/switch_course/" + courseId, needToken: true, isGzipType: true);
    }

    public static ValderixRequest Parameter()
    {
        return new ValderixRequest(ModuleV2 + "/parameter", needToken: true, isGzipType: true, httpMethod: BestHTTP.HTTPMethods.Get);
    }

    // ----------- response
    public class ParameterResponse
    {
        public ConfigResponse Config { get;  }
        public AudiosResponse Audios { get; }
        public VideosResponse Videos { get; }
        public ContestSpecialRuleResponse ContestSpecialRule { get;}
        public string ContestType { get; }

        /// <summary>
        /// config, audios, videos and contest_type must all be present. contest_special_rule may be
        /// missing, which leaves ContestSpecialRule null, and a null contest_type value yields a
        /// null ContestType.
        /// </summary>
        public ParameterResponse(Dictionary<string, object> response)
        {
            Config = new ConfigResponse((Dictionary<string, object>)response["config"]);
            Audios = new AudiosResponse((Dictionary<string, object>)response["audios"]);
            Videos = new VideosResponse((Dictionary<string, object>)response["videos"]);
            ContestSpecialRule = response.ContainsKey("contest_special_rule") ? new ContestSpecialRuleResponse((Dictionary<string, object>)response["contest_special_rule"]) : null;
            ContestType = response["contest_type"]?.ToString();
        }

        public class ConfigResponse
        {
            public bool EnableSaveEnergyMode { get; }

            public bool EnableFriendSystem { get; }
            
            public bool EnableTutorial { get; }

            public bool WithPet { get; }

            public bool ShowMyClasses { get; }

            public bool ShowChooseSectionsBtn { get; }

            public bool ShowMissionBtn { get; }

            public bool ShowDetailAnswer { get; }

            public bool ShowFreeRespawnable { get; }

            public bool Respawnable { get; }

            public bool ShowXptMissionsTab { get; }

            public bool ShowIntroVideo { get; }

            public bool ColorizeTerrain { get; }

            public bool NewCharacterSelect { get; }

            public bool AllowTreasureSignal { get; }

            public bool IsLimitIp { get; }

            public bool NeedSeatNumber { get; }

            public bool GradeQuestionRestricted { get; }

            public string CelebrationTheme { get; }

            private readonly DateTime? _courseStartTime;
            public DateTime? CourseStartTime => _courseStartTime;
            private readonly DateTime? _courseEndTime;
            public DateTime? CourseEndTime => _courseEndTime;

            /// <summary>
            /// Each flag is read with the indexer, so every key must be present or
            /// KeyNotFoundException is thrown. A null value reads as false through
            /// Convert.ToBoolean.
            /// </summary>
            public ConfigResponse(Dictionary<string, object> response)
            {
                EnableSaveEnergyMode = Convert.ToBoolean(response["enable_save_energy_mode"]);
                EnableFriendSystem = Convert.ToBoolean(response["enable_friend_system"]);
                EnableTutorial = Convert.ToBoolean(response["enable_tutorial"]);
                WithPet = Convert.ToBoolean(response["with_pet"]);
                ShowMyClasses = Convert.ToBoolean(response["show_my_classes"]);
                ShowChooseSectionsBtn = Convert.ToBoolean(response["show_choose_sections_btn"]);
                ShowMissionBtn = Convert.ToBoolean(response["show_mission_btn"]);
                ShowDetailAnswer = Convert.ToBoolean(response["show_detail_answer"]);
                ShowFreeRespawnable = Convert.ToBoolean(response["show_free_respawnable"]);
                Respawnable = Convert.ToBoolean(response["respawnable"]);
                ShowXptMissionsTab = Convert.ToBoolean(response["show_xpt_missions_tab"]);
                ShowIntroVideo = Convert.ToBoolean(response["show_intro_video"]);
                ColorizeTerrain = Convert.ToBoolean(response["colorize_terrain"]);
                NewCharacterSelect = Convert.ToBoolean(response["new_character_select"]);
                AllowTreasureSignal = Convert.ToBoolean(response["allow_treasure_signal"]);
                IsLimitIp = Convert.ToBoolean(response["is_limit_ip"]);
                NeedSeatNumber = Convert.ToBoolean(response["need_seat_number"]);
                GradeQuestionRestricted = Convert.ToBoolean(response["grade_question_restricted"]);
                // A null theme becomes string.Empty, so this property never holds null.
                CelebrationTheme = response["celebration_theme"] == null ? string.Empty : response["celebration_theme"].ToString();
                // The key must exist but its value may be null, and null leaves both times null.
                var availableTimeRanges = response["available_time_ranges"];
                if(availableTimeRanges != null)
                {
                    var (start, end) = ParseAvailableTimeRanges((List<object>)availableTimeRanges);
                    _courseStartTime = ParseDateTime(start);
                    _courseEndTime = ParseDateTime(end);
                }
                else
                {
                    _courseStartTime = null;
                    _courseEndTime = null;
                }
            }

            /// <summary>
            /// Expects a list of [start, end] pairs and uses only the first, so [[100, 160], [200,
            /// 260]] returns (100, 160). An empty outer list, or a first pair with fewer than two
            /// values, throws ArgumentOutOfRangeException.
            /// </summary>
            private static (int start, int end) ParseAvailableTimeRanges(List<object> availableTimeRanges)
            {
                var availableTimeRange = availableTimeRanges;
                var start = Convert.ToInt32(((List<object>)availableTimeRange[0])[0]);
                var end = Convert.ToInt32(((List<object>)availableTimeRange[0])[1]);
                return (start, end);
            }
            
            private static DateTime ParseDateTime(int time)
            {
                // The 1000L literal makes the multiplication run in long, turning seconds into
                // milliseconds without int overflow. For example, 100 becomes 100000, and 3000000
                // becomes 3000000000, which would not fit in an int.
                return CommonUtil.ConvertToDateTimeFromLong(time * 1000L);
            }
        }

        public class AudiosResponse
        {
            public IReadOnlyList<AudioResponse> AllAudios { get; }

            public AudiosResponse(Dictionary<string, object> response)
            {
                // Each key/value pair of the audios object becomes one entry, with the name taken
                // from the key and the URL from the value's text. Null or empty values are
                // dropped, so {"intro": "", "theme": "t.mp3"} yields only theme.
                AllAudios = response.Where(video => video.Value != null && !string.IsNullOrEmpty(video.Value.ToString())).Select(video => new AudioResponse(video.Key, video.Value.ToString())).ToArray();
            }

            public class AudioResponse
            {
                public string Name { get; }

                public string Url { get; }

                public AudioResponse(string name, string url)
                {
                    Name = name;
                    Url = url;
                }
            }
        }

        public class VideosResponse
        {
            public IReadOnlyList<VideoResponse> AllVideos { get; }

            public VideosResponse(Dictionary<string, object> response)
            {
                // Filters as AudiosResponse does: entries whose value is null or empty are left
                // out, and each key becomes the video name.
                AllVideos = response.Where(video => video.Value != null && !string.IsNullOrEmpty(video.Value.ToString())).Select(video => new VideoResponse(video.Key, video.Value.ToString())).ToArray();
            }

            public class VideoResponse
            {
                public string Name { get; }

                public string Url { get; }

                public VideoResponse(string name, string url)
                {
                    Name = name;
                    Url = url;
                }
            }
        }
        
        public class ContestSpecialRuleResponse
        {
            public bool EnableTimer { get;}
            
            public bool InstantRank { get; }
            
            public bool GcScoreRank { get; }
            
            public ContestSpecialRuleResponse(Dictionary<string, object> response)
            {
                // && short-circuits, so a missing key gives false without reaching the indexer;
                // each rule defaults to off.
                EnableTimer = response.ContainsKey("enable_timer") && Convert.ToBoolean(response["enable_timer"]);
                InstantRank = response.ContainsKey("instant_rank") && Convert.ToBoolean(response["instant_rank"]);
                GcScoreRank = response.ContainsKey("gc_score_rank") && Convert.ToBoolean(response["gc_score_rank"]);
            }
        }
    }
}
