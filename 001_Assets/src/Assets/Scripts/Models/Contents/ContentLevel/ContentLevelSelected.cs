/*
 * Domain event carrying the content level that was selected, plus a method attribute that hands
 * ContentLevelSelected's type to DomainEventHandler.
 */
using System;
using Modules.Core.Domain.Events;

namespace Models.Contents.ContentLevel
{
    public sealed class ContentLevelSelected : IDomainEvent
    {
        public ContentLevel SelectedContentLevel { get; }

        public ContentLevelSelected(ContentLevel selectedContentLevel)
        {
            SelectedContentLevel = selectedContentLevel;
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ContentLevelSelectedHandler : DomainEventHandler
    {
        public ContentLevelSelectedHandler() : base(typeof(ContentLevelSelected))
        {
        }
    }
}
