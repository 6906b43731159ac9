/*
 * Fixed identity for the chapter group level; every instance carries the same id, 5.
 */
namespace Models.Contents.ContentLevel.ChapterGroup
{
    public class ChapterGroupLevelIdentity : ContentLevelIdentity
    {
        private const int ChapterGroupLevelId = 5;

        private ChapterGroupLevelIdentity() : base(ChapterGroupLevelId) {}

        public static ChapterGroupLevelIdentity Create() => new ChapterGroupLevelIdentity();
    }
}
