/*
 * Domain event carrying the chapter list produced by a search. It comes with a method attribute
 * that passes this event type to the DomainEventHandler base, marking methods that handle it.
 */
namespace Models.Contents.ContentLevel.ChapterGroup
{
    using Content.Chapter;
    using Modules.Core.Domain.Events;
    using System;
    using System.Collections.Generic;

    public sealed class SearchChaptersChanged : IDomainEvent
    {
        public IReadOnlyList<Chapter> SearchedChapters { get; }

        public SearchChaptersChanged(IReadOnlyList<Chapter> searchedChapters) => SearchedChapters = searchedChapters;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class SearchChaptersChangedHandler : DomainEventHandler
    {
        public SearchChaptersChangedHandler() : base(typeof(SearchChaptersChanged)) {}
    }
}
