/*
 * Fixed identity for the publisher level; every instance is built with id 1.
 */
namespace Models.Contents.ContentLevel.Publisher
{
    public class PublisherLevelIdentity : ContentLevelIdentity
    {
        private const int PublisherLevelId = 1;

        private PublisherLevelIdentity() : base(PublisherLevelId) {}

        public static PublisherLevelIdentity Create() => new PublisherLevelIdentity();
    }
}
