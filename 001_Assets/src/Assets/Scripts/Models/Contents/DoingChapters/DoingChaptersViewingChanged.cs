/*
 * Domain event carrying the DoingChapters whose viewing state changed, plus a method attribute
 * that hands DoingChaptersViewingChanged's type to DomainEventHandler.
 */
using System;
using Modules.Core.Domain.Events;

namespace Models.Contents.DoingChapters
{
    public sealed class DoingChaptersViewingChanged : IDomainEvent
    {
        public DoingChapters DoingChapters { get; }

        public DoingChaptersViewingChanged(DoingChapters doingChapters)
        {
            DoingChapters = doingChapters;
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class DoingChaptersViewingChangedHandler : DomainEventHandler
    {
        public DoingChaptersViewingChangedHandler() : base(typeof(DoingChaptersViewingChanged))
        {
        }
    }
}
