/*
 * Represents one mission received from the server, filled from a JSON-style dictionary, and
 * answers status questions about it. The constructor passes the dictionary to RestoreFromJson,
 * which first reads the keys it expects unconditionally. It then reads the optional blocks
 * (reward, sub-missions, test mode, question counts) only when their keys exist. A parse error is
 * logged, and the object keeps whatever was set before the failure, with defaults for the rest.
 * MissionCenter builds its list from these objects and sorts them by the numeric value of Status.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Mission
{
    public int id { get; set; }
    public int num_of_finishers { get; set; }
    public int question_total_count { get; set; }
    public int question_finish_count { get; set; }
    public float progress { get; set; }
    public string name { get; set; }
    public string type { get; set; }
    public Status status { get; set; }
    public string category { get; set; }
    public string assigner { get; set; }
    public string remain_text { get; set; }
    public string description { get; set; }
    public string mission_answer_mode { get; set; }
    public string reward_name { get; set; }
    public int remain_rewards { get; set; }

    public int finished_sub_missions_count { get; set; }
    public int sub_missions_count { get; set; }
    /// <summary>
    /// Raw dictionaries for each sub-mission in server order; GetFirstSubmissionData returns the
    /// first one, or null when there are none.
    /// </summary>
    public List<Dictionary<string, dynamic>> sub_missions = new List<Dictionary<string, dynamic>>();

    // for questions in test mode 
    public int test_time { get; set; }
    public int correct_count { get; set; }
    /// <summary>
    /// Set only from the test_mode block; without it total stays 0 and IsTestMission is false.
    /// </summary>
    public int total { get; set; }
    public bool reach_threshold { get; set; }

    public const string ModeDefault = "default";
    public const string ModeStudy = "study";
    public const string ModeQuiz = "quiz";

    public const string CategoryWorld = "world";
    public const string CategoryGeneral = "general";
    public const string CategoryLiteracy = "xpt";

    /// <summary>
    /// The declared order gives start 0, suspend 1 and is_new 2, which
    /// MissionCenter.GetMissionsByCategory uses to list current missions first and new ones last.
    /// </summary>
    public enum Status
    {
        start, // current mission
        suspend, // pause on mission
        is_new // new mission
    }

    /// <summary>
    /// jsonData must be a Dictionary&lt;string, dynamic&gt;. Any other value becomes null, and
    /// RestoreFromJson logs the resulting error and leaves every field at its default.
    /// </summary>
    public Mission(dynamic jsonData)
    {
        RestoreFromJson(jsonData as Dictionary<string, dynamic>);
    }

    public bool HasReward()
    {
        return !string.IsNullOrEmpty(reward_name);
    }

    public bool IsComplete()
    {
        // Float progress within 0.001 of 1 counts as complete, so 0.9995 passes while 0.998 does
        // not.
        return Math.Abs(progress - 1f) < 0.001f;
    }

    public bool IsTestMission()
    {
        return total > 0;
    }

    public bool IsContinousMission()
    {
        return sub_missions_count > 0;
    }

    public bool IsNewMission()
    {
        return status == Status.is_new;
    }

    public bool IsPauseMission()
    {
        return status == Status.suspend;
    }

    public bool IsCurrentMission()
    {
        return status == Status.start;
    }

    public bool IsFinish()
    {
        // When neither finish_count nor total_count is present, both stay 0 and the mission counts
        // as finished.
        return question_finish_count >= question_total_count;
    }

    public Monster Reward()
    {
        return Singleton<PropsManager>.Instance.FindPropsByName(reward_name);
    }

    public Dictionary<string, dynamic> GetFirstSubmissionData()
    {
        if (sub_missions.Count > 0) return sub_missions[0];
        return null;
    }

    protected void RestoreFromJson(Dictionary<string, dynamic> data)
    {
        try
        {
            id = Convert.ToInt32(data["id"]);
            num_of_finishers = Convert.ToInt32(data["num_of_finishers"]);
            progress = Convert.ToSingle(data["progress"]);
            name = data["name"].ToString();
            type = data["type"].ToString();
            // Matched by name ignoring case, so "Is_New" maps to is_new; an unknown name throws
            // and stops the remaining parse.
            status = (Status)Enum.Parse(typeof(Status), data["status"].ToString(), true);
            category = data["category"].ToString();
            assigner = data["assigner"].ToString();
            remain_text = data["remain_text"].ToString();
            description = data["description"].ToString();
            mission_answer_mode = data["mission_answer_mode"].ToString();

            // reward_name stays null when missing or null, which HasReward reports as no reward.
            if (data.ContainsKey("reward_name") && data["reward_name"] != null)
                reward_name = data["reward_name"].ToString();

            if (data.ContainsKey("remain_rewards"))
                remain_rewards = Convert.ToInt32(data["remain_rewards"]);

            if (data.ContainsKey("sub_missions"))
            {
                // Entries are appended to any already present. Each must be a dictionary, or the
                // cast throws and the rest of the parse is skipped.
                var subMissions = data["sub_missions"] as List<dynamic>;
                for (var i = 0; i < subMissions.Count; i++)
                {
                    var subMission = (Dictionary<string, dynamic>)subMissions[i];
                    sub_missions.Add(subMission);
                }
            }

            if (data.ContainsKey("finished_sub_missions_count"))
                finished_sub_missions_count = Convert.ToInt32(data["finished_sub_missions_count"]);

            if (data.ContainsKey("sub_missions_count"))
                sub_missions_count = Convert.ToInt32(data["sub_missions_count"]);

            if (data.ContainsKey("test_mode"))
            {
                var testMode = (Dictionary<string, dynamic>)data["test_mode"];
                test_time = Convert.ToInt32(testMode["test_time"]);
                correct_count = Convert.ToInt32(testMode["correct_count"]);
                total = Convert.ToInt32(testMode["total"]);
                reach_threshold = Convert.ToBoolean(testMode["reach_threshold"]);
            }

            if (data.ContainsKey("finish_count"))
                question_finish_count = Convert.ToInt32(data["finish_count"]);

            if (data.ContainsKey("total_count"))
                question_total_count = Convert.ToInt32(data["total_count"]);
        }
        catch (Exception ex)
        {
            // Errors are logged rather than rethrown, so the caller still receives a Mission
            // object.
            Debug.LogError($"Parse Mission Error:{ex.Message}");
        }
    }
}
