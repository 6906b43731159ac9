/*
 * Base for a level of content. It has a name and an identity, exposes its contents and reports
 * which of them can be shown, and its generic subclass supplies the contents as a typed list.
 */
using System.Collections.Generic;
using System.Linq;
using Models.Contents.Content;
using Modules.Core.Domain.Entities;

namespace Models.Contents.ContentLevel
{
    public abstract class ContentLevel : Entity
    {
        public string Name { get; }

        /// <summary>
        /// True when no content is optional (an empty list counts) or when at least one optional
        /// content is available. A level that mixes required items with only unavailable optional
        /// ones gives false.
        /// </summary>
        public bool IsContentsAvailable =>
            Contents.All(content => content.IsOptional == false) ||
            Contents.Any(content => content.IsOptional && content.AsContentOptional().IsAvailable);

        public abstract IReadOnlyList<Content.Content> Contents { get; }


        public IReadOnlyList<Content.Content> AvailableContents =>
            Contents
                .Where(content => content.IsOptional == false || content.AsContentOptional().IsAvailable)
                .ToArray();

        protected ContentLevel(ContentLevelIdentity id, string name) : base(id)
        {
            Name = name;
        }
    }

    public abstract class ContentLevel<T> : ContentLevel where T : Content.Content
    {
        protected abstract IReadOnlyList<T> LevelContents { get; }

        public override IReadOnlyList<Content.Content> Contents => LevelContents;

        protected ContentLevel(ContentLevelIdentity id, string name) : base(id, name)
        {
        }
    }
}
