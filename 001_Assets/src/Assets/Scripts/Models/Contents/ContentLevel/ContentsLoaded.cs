/*
 * Domain event carrying the content level whose contents were loaded, plus a method attribute that
 * hands ContentsLoaded's type to DomainEventHandler.
 */
using System;
using Modules.Core.Domain.Events;

namespace Models.Contents.ContentLevel
{
    public sealed class ContentsLoaded : IDomainEvent
    {
        public ContentLevel LoadedContentLevel { get; }

        public ContentsLoaded(ContentLevel loadedContentLevel)
        {
            LoadedContentLevel = loadedContentLevel;
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ContentsLoadedHandler : DomainEventHandler
    {
        public ContentsLoadedHandler() : base(typeof(ContentsLoaded))
        {
        }
    }
}
