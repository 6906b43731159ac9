/*
 * Holds a course's descriptive fields and exposes its feature switches, each read from the current
 * CourseParameter. parameter starts as CourseParameter.Default and is replaced whenever
 * UpdateCourseTime runs, so every flag reflects whichever parameter was assigned last.
 */
using Models.Courses.Parameter;
using System;
using UnityEngine;
using UnityEngine.UI;

public class Course
{
	public const string CategoryTaiwan = "global";
	public const string CategoryMalaysia = "malaysia";
	public const string CategoryHongKong = "hk";	

	public int id;
	public string course_code;
	public string course_name;
	public string description;
	public bool is_public;
	public string language;
	public string school_id;
	public string icon_url;

	public int category;
	public int order;
    public CourseParameter parameter = CourseParameter.Default;

    public void UpdateCourseTime(DateTime startTime, DateTime endTime)
    {
        // Assigns the CourseParameter returned by parameter.UpdateCourseTime back to the field, so
        // later flag reads use that result.
        parameter = parameter.UpdateCourseTime(startTime, endTime);
    }

    public bool IsContest
    {
        get
        {
            // Unlike the other flags, this one reads HasContestSpecialRule on the parameter
            // itself, not on its Config.
            return parameter.HasContestSpecialRule;
        }
    }

    /// <summary>
    /// Each property from here on returns one flag from parameter.Config. Several have names that
    /// differ from the flags they read: IsShowMyClasses reads IsEnableMyClasses,
    /// IsShowChooseSectionsButton reads IsEnableChooseContents, HasIpLimit reads IsIpLimited,
    /// IsEnableCourseVideo reads IsShowIntroVideo, and IsEnableSignalButton reads
    /// IsAllowTreasureSignal.
    /// </summary>
    public bool IsEnableFriendSystem
    {
        get
        {
            return parameter.Config.IsEnableFriend;
        }
    }

    public bool IsEnableTutorial
    {
        get
        {
            return parameter.Config.IsEnableTutorial;
        }
    }

    public bool IsEnablePet
    {
        get
        {
            return parameter.Config.IsEnablePet;
        }
    }

    public bool IsEnableSaveEnergyMode
    {
        get
        {
            return parameter.Config.IsEnableSaveEnergyMode;
        }
    }

    public bool IsShowMyClasses
    {
        get
        {
            return parameter.Config.IsEnableMyClasses;
        }
    }

    public bool IsShowChooseSectionsButton
    {
        get
        {
            return parameter.Config.IsEnableChooseContents;
        }
    }

    public bool IsShowMissionButton
    {
        get
        {
            return parameter.Config.IsEnableMission;
        }
    }

    public bool IsShowDetailAnswer
    {
        get
        {
            return parameter.Config.IsEnableDetailAnswer;
        }
    }

    public bool HasIpLimit
    {
        get
        {
            return parameter.Config.IsIpLimited;
        }
    }

    public bool IsEnableCourseVideo
    {
        get
        {
            return parameter.Config.IsShowIntroVideo;
        }
    }

    public bool IsEnableSignalButton
    {
        get
        {
            return parameter.Config.IsAllowTreasureSignal;
        }
    }
}
