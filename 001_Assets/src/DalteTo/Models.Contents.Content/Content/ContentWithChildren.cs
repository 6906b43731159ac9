/*
 * Base for content that owns a typed child list, exposing it both as IReadOnlyList<T> and, through
 * IReadOnlyList covariance, as IReadOnlyList<Content>.
 */
namespace Models.Contents.Content
{
    using System.Collections.Generic;

    public abstract class ContentWithChildren<T> : Content, IContentWithChildren<T> where T : Content
    {
        public IReadOnlyList<Content> Children => ContentChildren;
        /// <summary>
        /// Subclasses can replace the list after construction.
        /// </summary>
        public IReadOnlyList<T> ContentChildren { get; protected set; }

        protected ContentWithChildren(ContentIdentity contentIdentity, ContentName contentName, IReadOnlyList<T> children)
            : base(contentIdentity, contentName) => ContentChildren = children;
    }
}
