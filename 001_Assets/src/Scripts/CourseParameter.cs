/*
 * Holds per-course switches, times and media settings, filled from server JSON by RestoreFromJson.
 * Most values come from the config dictionary; audios and videos come from keys beside it. A
 * contest_special_rule block pulls in contest times and ranking switches through
 * UpdateContestParameter. Fields keep their initialised defaults unless their key is present, so
 * the object can be read before or without restoring. Any exception during the parse is logged and
 * stops the remaining steps, but fields already set keep their values.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Collections.Generic;

public class CourseParameter
{
    /// <summary>
    /// These are keys into courseSpecialAudios; the matching Default BGM values are used when the
    /// server sends null.
    /// </summary>
    public const string DefaultMapBGMKey = "oceanMapBGM";
    public const string DefaultMapMenuBGMKey = "mapMenuBGM";
    public const string DefaultMapFightBGMKey = "mapFightBGM";
    public const string DefaultCharacterBGMKey = "selectCharacterBGM";
    public const string DefaultMapBGM = "";
    public const string DefaultMapMenuBGM = "";
    public const string DefaultMapFightBGM = "";
    public const string DefaultCharacterBGM = "";

    public string celebration_theme = "";
    //儲蓄模式開關
    public bool enable_save_energy_mode = true;
    //好友系統開關
    public bool enable_friend_system = true;
    //導覽教學開關
    public bool enable_tutorial = true;
    //是否需要座號
    public bool need_seat_number = true;
    //是否開啟挑戰特別規則 
    public bool contest_special_rule;
    // 是否顯示我的班級
    public bool show_my_classes = true;
    //是否展示「選擇章節」相關介面
    public bool show_choose_sections_btn = true;
    //show_mission_btn
    public bool show_mission_btn = true;
    public bool show_detail_answer = true;
    // 是否顯示介紹影片
    public bool show_intro_video;
    //是否允許回命
    public bool respawnable = true;
    // 是否限制 IP
    public bool ip_limit;
    // 是否記錄 GC 分數排名
    public bool gc_score_rank;
    // 是否顯示 instant rank 相關功能
    public bool instant_rank;
    // 是否記錄 timer 相關分數
    public bool enable_timer;
    // 是否開啟顏色系小地圖
    public bool colorize_terrain;
    public bool isNeedChangeBGM;
    public bool show_free_respawnable = true;
    public bool is_new_character_select = true;
    public bool with_pet;
    public bool is_closed_course;
    public bool show_xpt_missions_tab;

    public TimeSpan novice_protection_lasting_time;
    public DateTime contest_start_time;
    public DateTime contest_close_time;

    public Dictionary<string, string> courseVideos = new Dictionary<string, string>();
    /// <summary>
    /// Seeded with all four keys so readers can index them without checking first; an empty string
    /// means there is no course-specific track.
    /// </summary>
    public Dictionary<string, string> courseSpecialAudios = new Dictionary<string, string>
    {
        { DefaultMapBGMKey, "" },
        { DefaultMapMenuBGMKey, "" },
        { DefaultMapFightBGMKey, "" },
        { DefaultCharacterBGMKey, "" },
    };

    public void RestoreFromJson(Dictionary<string, object> jsonData)
    {
        // If config is missing or is not a dictionary, the cast below throws, so the catch logs it
        // and no field changes.
        try
        {
            //查閱伺服器端的config設定
            Dictionary<string, object> configData = (Dictionary<string, object>)jsonData["config"];
            // For most flags, a key that is present with a null value counts as true, any other
            // value goes through Convert.ToBoolean, and an absent key keeps the field's default.
            if (configData.ContainsKey("need_seat_number"))
                need_seat_number = configData["need_seat_number"] == null || Convert.ToBoolean(configData["need_seat_number"]);

            // Either due_time format yields courseDueDate, and the first one, which carries a GMT
            // offset, is adjusted to UTC. A string that matches neither format makes ParseExact
            // throw, which skips every later setting in this method.
            if (configData.ContainsKey("due_time") && configData["due_time"] != null)
            {
                DateTime courseDueDate;
                string dueTime = configData["due_time"].ToString();
                if (!DateTime.TryParseExact(
                    dueTime, 
                    "ddd MMM dd yyyy HH:mm:ss 'GMT'K",
                    CultureInfo.InvariantCulture, 
                    DateTimeStyles.AdjustToUniversal, 
                    out courseDueDate))
                {
                    // Fallback for existing courses.
                    courseDueDate = DateTime.ParseExact(
                        dueTime, 
                        "yyyy-MM-dd H:mm:ss zzz",
                        CultureInfo.InvariantCulture);
                }
                // A course whose due time has passed is marked closed; a null or absent due_time
                // leaves is_closed_course false.
                is_closed_course = DateTime.Now > courseDueDate;
            }

            if (configData.ContainsKey("celebration_theme"))
                celebration_theme = configData["celebration_theme"] == null ? "" : configData["celebration_theme"].ToString();
            // The server sends negative switches here (disable_save_energy_mode,
            // disable_tutorial), so the value is inverted; a null value still yields enabled.
            if (configData.ContainsKey("disable_save_energy_mode"))
                enable_save_energy_mode = configData["disable_save_energy_mode"] == null || !Convert.ToBoolean(configData["disable_save_energy_mode"]);
            if (configData.ContainsKey("enable_friend_system"))
                enable_friend_system = configData["enable_friend_system"] == null || Convert.ToBoolean(configData["enable_friend_system"]);
            if (configData.ContainsKey("disable_tutorial"))
                enable_tutorial = configData["disable_tutorial"] == null || !Convert.ToBoolean(configData["disable_tutorial"]);
            if (configData.ContainsKey("show_my_classes"))
                show_my_classes = configData["show_my_classes"] == null || Convert.ToBoolean(configData["show_my_classes"]);
            if (configData.ContainsKey("show_choose_sections_btn"))
                show_choose_sections_btn = configData["show_choose_sections_btn"] == null || Convert.ToBoolean(configData["show_choose_sections_btn"]);
            if (configData.ContainsKey("show_mission_btn"))
                show_mission_btn = configData["show_mission_btn"] == null || Convert.ToBoolean(configData["show_mission_btn"]);
            if (configData.ContainsKey("show_detail_answer"))
                show_detail_answer = configData["show_detail_answer"] == null || Convert.ToBoolean(configData["show_detail_answer"]);
            // show_intro_video, colorize_terrain, show_free_respawnable and new_character_select
            // have no null branch and take Convert.ToBoolean of the raw value.
            if (configData.ContainsKey("show_intro_video"))
                show_intro_video = Convert.ToBoolean(configData["show_intro_video"]);
            if (configData.ContainsKey("respawnable"))
                respawnable = configData["respawnable"] == null || Convert.ToBoolean(configData["respawnable"]);
            // The value is in seconds: 90 gives a span of 1 minute 30 seconds.
            if (configData.ContainsKey("novice_protection_lasting_time"))
                novice_protection_lasting_time = new TimeSpan(0, 0, Convert.ToInt32(configData["novice_protection_lasting_time"]));
            // Only the presence of the key matters; its value is never read.
            if (configData.ContainsKey("limit_ip_list"))
                ip_limit = true;
            if (configData.ContainsKey("colorize_terrain"))
                colorize_terrain = Convert.ToBoolean(configData["colorize_terrain"]);
                
            if (configData.ContainsKey("show_free_respawnable"))
                show_free_respawnable = Convert.ToBoolean(configData["show_free_respawnable"]);
            if (configData.ContainsKey("new_character_select"))
                is_new_character_select = Convert.ToBoolean(configData["new_character_select"]);
            // with_pet and show_xpt_missions_tab treat a null value as false, unlike the flags
            // above.
            if (configData.ContainsKey("with_pet"))
                with_pet = configData["with_pet"] != null && Convert.ToBoolean(configData["with_pet"]);

            if (configData.ContainsKey("show_xpt_missions_tab"))
                show_xpt_missions_tab = configData["show_xpt_missions_tab"] != null && Convert.ToBoolean(configData["show_xpt_missions_tab"]);

            // audios and videos are read from the top level of jsonData, not from config.
            if (jsonData.ContainsKey("audios"))
                UpdateParameterAudio(jsonData["audios"] as Dictionary<string, object>);
            if (jsonData.ContainsKey("videos"))
                UpdateVideoParameter(jsonData["videos"] as Dictionary<string, object>);
            //處理條件性設定
            if (configData.ContainsKey("contest_special_rule"))
            {
                // The key's presence alone turns on contest_special_rule. Its nested config, if
                // present, is applied last, so its show_my_classes overrides the value read
                // earlier from config.
                Dictionary<string, object> timeData = configData["contest_special_rule"] as Dictionary<string, object>;
                //如果存在，則啟動挑戰特別規則
                contest_special_rule = true;
                //獲取其他時間設定（包含 enable_timer 等）
                if (timeData.ContainsKey("config"))
                    UpdateContestParameter(timeData["config"] as Dictionary<string, object>);
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError(string.Format("Error When Parse Course Parameter!\n{0}", e.Message));
        }
    }

    /// <summary>
    /// Overwrites only the audio slots whose keys are present, and a null value resets that slot to
    /// its empty default. isNeedChangeBGM ends true when any of the four slots holds a non-empty
    /// url, including slots set by an earlier call.
    /// </summary>
    private void UpdateParameterAudio(Dictionary<string, object> audioData)
    {
        if (audioData.ContainsKey("map_bgm"))
            courseSpecialAudios[DefaultMapBGMKey] = audioData["map_bgm"] == null ? DefaultMapBGM : audioData["map_bgm"].ToString();

        if (audioData.ContainsKey("map_menu_bgm"))
            courseSpecialAudios[DefaultMapMenuBGMKey] = audioData["map_menu_bgm"] == null ? DefaultMapMenuBGM : audioData["map_menu_bgm"].ToString();

        if (audioData.ContainsKey("map_fight_bgm"))
            courseSpecialAudios[DefaultMapFightBGMKey] = audioData["map_fight_bgm"] == null ? DefaultMapFightBGM : audioData["map_fight_bgm"].ToString();

        if (audioData.ContainsKey("character_bgm"))
            courseSpecialAudios[DefaultCharacterBGMKey] = audioData["character_bgm"] == null ? DefaultCharacterBGM : audioData["character_bgm"].ToString();
        // Check if url has changed
        isNeedChangeBGM = courseSpecialAudios.Where(
            url => url.Value != "" && url.Value != null).ToList().Count > 0;
    }

    /// <summary>
    /// Keeps only entries whose value is non-null and non-empty. Dictionary.Add throws on a key
    /// already stored, so a second call that brings the same video key ends in RestoreFromJson's
    /// catch.
    /// </summary>
    private void UpdateVideoParameter(Dictionary<string, object> videoData)
    {
        foreach (var item in videoData)
        {
            if (item.Value != null && !string.IsNullOrEmpty(item.Value.ToString()))
            {
                courseVideos.Add(item.Key, item.Value.ToString());
            }
        }
    }

    private void UpdateContestParameter(Dictionary<string, object> contestParameter)
    {
        if (contestParameter.ContainsKey("available_time_ranges"))
        {
            // Only the first range is used. Its two entries are in seconds and are widened to long
            // milliseconds before conversion, so 5 becomes 5000 without int overflow.
            List<object> dateRanges = contestParameter["available_time_ranges"] as List<object>;
            int startTime = Convert.ToInt32((dateRanges[0] as List<object>)[0]);
            int closeTime = Convert.ToInt32((dateRanges[0] as List<object>)[1]);
            contest_start_time = CommonUtil.ConvertToDateTimeFromLong(startTime * 1000L);
            contest_close_time = CommonUtil.ConvertToDateTimeFromLong(closeTime * 1000L);
        }

        if (contestParameter.ContainsKey("enable_timer"))
            enable_timer = Convert.ToBoolean(contestParameter["enable_timer"]);

        if (contestParameter.ContainsKey("instant_rank"))
            instant_rank = Convert.ToBoolean(contestParameter["instant_rank"]);

        if (contestParameter.ContainsKey("gc_score_rank"))
            gc_score_rank = Convert.ToBoolean(contestParameter["gc_score_rank"]);

        //是否強制關閉
        show_my_classes = false;
        // show_my_classes is forced off for contests and turned back on only by an explicit
        // show_my_classes value in this block.
        if (contestParameter.ContainsKey("show_my_classes"))
            show_my_classes = Convert.ToBoolean(contestParameter["show_my_classes"]);
    }
}
