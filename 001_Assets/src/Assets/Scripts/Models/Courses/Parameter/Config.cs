/*
 * Holds a course's feature switches and its open time window as a value object. Default keeps the
 * initializer values, FromConfigResponse copies every property from the server response, and
 * UpdateCourseTime returns a changed copy while the original stays as it was. Equality covers all
 * 21 properties.
 */
using System;
using System.Collections.Generic;
using CSharpFunctionalExtensions;

namespace Models.Courses.Parameter
{
    /// <summary>
    /// The course's switches and its open time (always open when the server gives none).
    /// </summary>
    public class Config : ValueObject
    {
        /// <summary>
        /// Initializer values apply only through Default, because FromConfigResponse sets every
        /// property. Pet, the XPT missions tab, the intro video, terrain colouring, treasure
        /// signal, IP limit and grade restriction default to off; the other switches default to on.
        /// </summary>
        public bool IsEnableSaveEnergyMode { get; private set; } = true;
        public bool IsEnableFriend { get; private set; } = true;
        public bool IsEnableTutorial { get; private set; } = true;
        public bool IsEnablePet { get; private set; }
        public bool IsEnableMyClasses { get; private set; } = true;
        public bool IsEnableChooseContents { get; private set; } = true;
        public bool IsEnableMission { get; private set; } = true;
        public bool IsEnableDetailAnswer { get; private set; } = true;
        public bool IsEnableFreeRespawn { get; private set; } = true;
        public bool IsEnableRespawn { get; private set; } = true;
        public bool IsShowXptMissionsTab { get; private set; }
        public bool IsShowIntroVideo { get; private set; }
        public bool IsTerrainColorized { get; private set; }
        public bool IsNewCharacterSelect { get; private set; } = true;
        public bool IsAllowTreasureSignal { get; private set; }
        public bool IsIpLimited { get; private set; }
        public bool IsNeedSeatNumber { get; private set; } = true;
        public bool IsGradeQuestionRestricted { get; private set; }
        public string CelebrationTheme { get; private set; } = string.Empty;
        /// <summary>
        /// MinValue and MaxValue make an unbounded window, so a course without times is never
        /// closed.
        /// </summary>
        public DateTime CourseStartTime { get; private set; } = DateTime.MinValue;
        public DateTime CourseEndTime { get; private set; } = DateTime.MaxValue;

        /// <summary>
        /// Compares the local DateTime.Now with both bounds, which are inclusive. For example, with
        /// start 9:00 and end 17:00, the course is closed at 8:59 and 17:01 and still open at
        /// exactly 17:00. DateTime comparison uses ticks and ignores DateTimeKind.
        /// </summary>
        public bool IsCourseClosed => DateTime.Now < CourseStartTime || DateTime.Now > CourseEndTime;

        /// <summary>
        /// Private, so instances come only from Default, FromConfigResponse or the clone in
        /// UpdateCourseTime.
        /// </summary>
        private Config() {}

        /// <summary>
        /// Returns a new instance on each read, so callers never share one object.
        /// </summary>
        public static Config Default => new Config();

        /// <summary>
        /// A null start or end time from the response falls back to the unbounded value, as in
        /// Default.
        /// </summary>
        public static Config FromConfigResponse(APICourses.ParameterResponse.ConfigResponse response) => new Config
        {
            IsEnableSaveEnergyMode = response.EnableSaveEnergyMode,
            IsEnableFriend = response.EnableFriendSystem,
            IsEnableTutorial = response.EnableTutorial,
            IsEnablePet = response.WithPet,
            IsEnableMyClasses = response.ShowMyClasses,
            IsEnableChooseContents = response.ShowChooseSectionsBtn,
            IsEnableMission = response.ShowMissionBtn,
            IsEnableDetailAnswer = response.ShowDetailAnswer,
            IsEnableFreeRespawn = response.ShowFreeRespawnable,
            IsEnableRespawn = response.Respawnable,
            IsShowXptMissionsTab = response.ShowXptMissionsTab,
            IsShowIntroVideo = response.ShowIntroVideo,
            IsTerrainColorized = response.ColorizeTerrain,
            IsNewCharacterSelect = response.NewCharacterSelect,
            IsAllowTreasureSignal = response.AllowTreasureSignal,
            IsIpLimited = response.IsLimitIp,
            IsNeedSeatNumber = response.NeedSeatNumber,
            IsGradeQuestionRestricted = response.GradeQuestionRestricted,
            CelebrationTheme = response.CelebrationTheme,
            CourseStartTime = response.CourseStartTime ?? DateTime.MinValue,
            CourseEndTime = response.CourseEndTime ?? DateTime.MaxValue,
        };

        /// <summary>
        /// Stores the times as given; with a start later than the end, IsCourseClosed is true at
        /// every moment.
        /// </summary>
        public Config UpdateCourseTime(DateTime startTime, DateTime endTime)
        {
            // MemberwiseClone is a shallow copy, which is enough here because every property is a
            // bool, a string or a DateTime.
            var config = (Config)MemberwiseClone();
            config.CourseStartTime = startTime;
            config.CourseEndTime = endTime;
            return config;
        }

        /// <summary>
        /// Equality and the hash use only what this method yields, so a new property must be added
        /// here to count.
        /// </summary>
        protected override IEnumerable<object> GetEqualityComponents()
        {
            yield return IsEnableSaveEnergyMode;
            yield return IsEnableFriend;
            yield return IsEnableTutorial;
            yield return IsEnablePet;
            yield return IsEnableMyClasses;
            yield return IsEnableChooseContents;
            yield return IsEnableMission;
            yield return IsEnableDetailAnswer;
            yield return IsEnableFreeRespawn;
            yield return IsEnableRespawn;
            yield return IsShowXptMissionsTab;
            yield return IsShowIntroVideo;
            yield return IsTerrainColorized;
            yield return IsNewCharacterSelect;
            yield return IsAllowTreasureSignal;
            yield return IsIpLimited;
            yield return IsNeedSeatNumber;
            yield return IsGradeQuestionRestricted;
            yield return CelebrationTheme;
            yield return CourseStartTime;
            yield return CourseEndTime;
        }
    }
}
