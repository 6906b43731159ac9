/*
 * Builds an immutable bundle of course settings (config, audios, videos, optional contest special
 * rule, course type) from an API parameter response. Instances are compared by value over those
 * five parts. UpdateCourseTime returns a new bundle in which only the config is replaced, so
 * existing instances are never changed.
 */
using CSharpFunctionalExtensions;
using System;
using System.Collections.Generic;

namespace Models.Courses.Parameter
{
    public class CourseParameter : ValueObject
    {
        public Config Config { get; }
        public Audios Audios { get; }
        public Videos Videos { get; }
        public ContestSpecialRule ContestSpecialRule { get; }
        public CourseType CourseType { get; }

        /// <summary>
        /// False only when the rule was left null, which FromParameterResponse does when the
        /// response carries no contest special rule.
        /// </summary>
        public bool HasContestSpecialRule => ContestSpecialRule != null;

        /// <summary>
        /// Only Config is rebuilt with the new times. The other four parts are passed on unchanged
        /// into the new instance.
        /// </summary>
        public CourseParameter UpdateCourseTime(DateTime startTime, DateTime endTime) =>
            new CourseParameter(Config.UpdateCourseTime(startTime, endTime), Audios, Videos, ContestSpecialRule, CourseType);

        private CourseParameter(
            Config config, 
            Audios audios, 
            Videos videos, 
            ContestSpecialRule contestSpecialRule,
            CourseType courseType
        )
        {
            Config = config;
            Audios = audios;
            Videos = videos;
            ContestSpecialRule = contestSpecialRule;
            CourseType = courseType;
        }

        public static CourseParameter FromParameterResponse(APICourses.ParameterResponse parameterResponse)
        {
            var config = Config.FromConfigResponse(parameterResponse.Config);
            var audios = Audios.FromAudiosResponse(parameterResponse.Audios);
            var videos = Videos.FromVideosResponse(parameterResponse.Videos);
            // The rule is optional in the response, so a missing one stays null instead of being
            // converted.
            var contestSpecialRule = parameterResponse.ContestSpecialRule != null
                ? ContestSpecialRule.FromContestSpecialRuleResponse(parameterResponse.ContestSpecialRule)
                : null;
            var courseType = CourseType.CreateFromContestType(parameterResponse.ContestType);
            return new CourseParameter(config, audios, videos, contestSpecialRule, courseType);
        }

        /// <summary>
        /// A new instance is built on every read of this property.
        /// </summary>
        public static CourseParameter Default => new CourseParameter(
            Config.Default,
            Audios.Default,
            Videos.Default,
            ContestSpecialRule.Default,
            Courses.Parameter.CourseType.Normal
        );

        /// <summary>
        /// The order of these components is part of the equality check, so it must match for two
        /// bundles to compare equal.
        /// </summary>
        protected override IEnumerable<object> GetEqualityComponents()
        {
            yield return Config;
            yield return Audios;
            yield return Videos;
            yield return ContestSpecialRule;
            yield return CourseType;
        }
    }
}
