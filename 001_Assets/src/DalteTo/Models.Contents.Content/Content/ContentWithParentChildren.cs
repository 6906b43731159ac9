/*
 * Combines the parent and child bases for content in the middle of the tree: the typed parent is
 * set once, while subclasses can reassign the children.
 */
namespace Models.Contents.Content
{
    using System.Collections.Generic;

    public abstract class ContentWithParentChildren<T, U> : Content, IContentWithParent<T>, IContentWithChildren<U>
        where T : Content where U : Content
    {
        public Content Parent => ContentParent;
        public T ContentParent { get; }

        public IReadOnlyList<Content> Children => ContentChildren;
        public IReadOnlyList<U> ContentChildren { get; protected set; }

        /// <summary>
        /// Children may be passed empty and filled in later, as Year does once its volumes exist.
        /// </summary>
        protected ContentWithParentChildren(ContentIdentity contentIdentity, ContentName contentName, T parent,
            IReadOnlyList<U> children) : base(contentIdentity, contentName)
        {
            ContentParent = parent;
            ContentChildren = children;
        }
    }
}
