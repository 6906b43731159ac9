/*
 * Abstract base for every content node. It holds a ContentIdentity and a ContentName, and it
 * derives its capability flags by checking which marker interfaces the concrete type implements.
 */
namespace Models.Contents.Content
{
    using Modules.Core.Domain.Entities;

    public abstract class Content : Entity
    {
        public new ContentIdentity Id => (ContentIdentity) base.Id;
        public bool HasParent => this is IContentWithParent;
        public bool HasChildren => this is IContentWithChildren;
        public bool IsOptional => this is IContentOptional;
        public bool IsGradable => this is IContentGradable;
        public bool IsNone => this is NoneContent;
        public ContentName Name { get; }

        protected Content(ContentIdentity contentIdentity, ContentName contentName) : base(contentIdentity) =>
            Name = contentName;

        /// <summary>
        /// Builds a new NoneContent on each read.
        /// </summary>
        public static NoneContent None => NoneContent.Create();
    }
}
