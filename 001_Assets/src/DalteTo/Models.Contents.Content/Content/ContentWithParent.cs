/*
 * Base for content whose typed parent is fixed at construction; Parent returns that same object
 * viewed as Content.
 */
namespace Models.Contents.Content
{
    public abstract class ContentWithParent<T> : Content, IContentWithParent<T> where T : Content
    {
        public Content Parent => ContentParent;
        public T ContentParent { get; }

        protected ContentWithParent(ContentIdentity contentIdentity, ContentName contentName, T parent)
            : base(contentIdentity, contentName) => ContentParent = parent;
    }
}
