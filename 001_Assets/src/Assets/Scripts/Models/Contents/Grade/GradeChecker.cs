/*
 * Decides whether a grade suits the current user, reading the user and course singletons on each
 * call. A grade passes when the course does not restrict by grade, when either grade is none, or
 * when it is at least the user's grade.
 */
namespace Models.Contents.Grade
{
    public class GradeChecker
    {
        private UserManager UserManager => Singleton<UserManager>.Instance;
        private CourseManager CourseManager => Singleton<CourseManager>.Instance;

        public bool IsProperGradeForUser(Grade grade)
        {
            return (IsProperGradeCheckEnabled == false)
                   || grade.IsNoGrade
                   || UserGrade.IsNoGrade
                   || grade >= UserGrade;
        }

        private Grade UserGrade => Grade.Create(UserManager.currentUser.grade);

        private bool IsProperGradeCheckEnabled => CourseManager.CurrentCourse.parameter.Config.IsGradeQuestionRestricted;
    }
}
