/*
 * Event raised with a DoingChapters instance and the count of added chapters from before a change.
 * IsAddedDoingChaptersIncreased reads the current count when accessed: an old count of 1 against a
 * current count of 2 gives true, and equal counts give false.
 */
using System;
using Modules.Core.Domain.Events;

namespace Models.Contents.DoingChapters
{
    public sealed class DoingChaptersChanged : IDomainEvent
    {
        public DoingChapters DoingChapters { get; }

        public bool IsAddedDoingChaptersIncreased => OldAddedDoingChaptersCount < DoingChapters.DoingChaptersAddedCount;

        private int OldAddedDoingChaptersCount { get; }

        public DoingChaptersChanged(DoingChapters doingChapters, int oldAddedDoingChaptersCount)
        {
            DoingChapters = doingChapters;
            OldAddedDoingChaptersCount = oldAddedDoingChaptersCount;
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class DoingChaptersChangedHandler : DomainEventHandler
    {
        public DoingChaptersChangedHandler() : base(typeof(DoingChaptersChanged))
        {
        }
    }
}
