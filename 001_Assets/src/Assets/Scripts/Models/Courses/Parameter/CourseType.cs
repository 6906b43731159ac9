using System.Collections.Generic;
using CSharpFunctionalExtensions;

namespace Models.Courses.Parameter
{
    /// <summary>
    /// The kind of course: normal, or the contest type the server names.
    /// </summary>
    public class CourseType : ValueObject
    {
        public string Name { get; }

        private CourseType(string name)
        {
            Name = name;
        }

        public static CourseType Normal => new CourseType("normal");

        public static CourseType CreateFromContestType(string contestType) =>
            string.IsNullOrEmpty(contestType) ? Normal : new CourseType(contestType);

        protected override IEnumerable<object> GetEqualityComponents()
        {
            yield return Name;
        }
    }
}
