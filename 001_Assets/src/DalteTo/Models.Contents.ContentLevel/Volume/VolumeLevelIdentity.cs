/*
 * Fixed identity for the volume level; every instance carries id 4.
 */
namespace Models.Contents.ContentLevel.Volume
{
    public class VolumeLevelIdentity : ContentLevelIdentity
    {
        private const int VolumeLevelId = 4;

        private VolumeLevelIdentity() : base(VolumeLevelId) {}

        public static VolumeLevelIdentity Create() => new VolumeLevelIdentity();
    }
}
