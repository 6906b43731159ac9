/*
 * Every YearLevelIdentity carries the same fixed id, 3, so all year levels share one identity
 * value.
 */
namespace Models.Contents.ContentLevel.Year
{
    public class YearLevelIdentity : ContentLevelIdentity
    {
        private YearLevelIdentity() : base(YearLevelId)
        {
        }

        private const int YearLevelId = 3;

        public static YearLevelIdentity Create()
        {
            return new YearLevelIdentity();
        }
    }
}
