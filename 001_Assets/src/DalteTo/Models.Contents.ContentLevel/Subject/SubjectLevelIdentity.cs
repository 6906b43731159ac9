/*
 * Fixed identity for the subject level; every instance carries id 2.
 */
namespace Models.Contents.ContentLevel.Subject
{
    public class SubjectLevelIdentity : ContentLevelIdentity
    {
        private const int SubjectLevelId = 2;

        private SubjectLevelIdentity() : base(SubjectLevelId) {}

        public static SubjectLevelIdentity Create() => new SubjectLevelIdentity();
    }
}
