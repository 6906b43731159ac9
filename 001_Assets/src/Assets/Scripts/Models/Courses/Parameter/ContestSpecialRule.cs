/*
 * An immutable set of three contest toggles read from the server response and compared by value.
 */
using System.Collections.Generic;
using CSharpFunctionalExtensions;

namespace Models.Courses.Parameter
{
    public class ContestSpecialRule : ValueObject
    {
        /// <summary>
        /// Copied one to one from the response's EnableTimer, InstantRank and GcScoreRank.
        /// </summary>
        public bool IsEnableTimer { get; }
        public bool IsEnableInstantRank { get; }
        public bool IsEnableGcScoreRank { get; }

        /// <summary>
        /// Private, so instances come only from the response factory.
        /// </summary>
        private ContestSpecialRule(bool isEnableTimer, bool isEnableInstantRank, bool isEnableGcScoreRank)
        {
            IsEnableTimer = isEnableTimer;
            IsEnableInstantRank = isEnableInstantRank;
            IsEnableGcScoreRank = isEnableGcScoreRank;
        }

        /// <summary>
        /// Callers that get Default receive null rather than an instance, so they must check for
        /// null before reading these flags.
        /// </summary>
        public static ContestSpecialRule FromContestSpecialRuleResponse(APICourses.ParameterResponse.ContestSpecialRuleResponse response) => new ContestSpecialRule(
            isEnableTimer: response.EnableTimer,
            isEnableInstantRank: response.InstantRank,
            isEnableGcScoreRank: response.GcScoreRank
        );

        // a course without contest rules has none (CourseParameter.HasContestSpecialRule)
        public static ContestSpecialRule Default => null;

        /// <summary>
        /// All three flags count, so two rules are equal only when every toggle matches.
        /// </summary>
        protected override IEnumerable<object> GetEqualityComponents()
        {
            yield return IsEnableTimer;
            yield return IsEnableInstantRank;
            yield return IsEnableGcScoreRank;
        }
    }
}
