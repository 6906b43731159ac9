/*
 * Base for entities that collect domain events. Subclasses add events, and callers pull them out
 * in the order they were added, which empties the collection.
 */
using System.Collections.Generic;
using Modules.Core.Domain.Events;

namespace Modules.Core.Domain.Entities
{
    public abstract class AggregateRoot : Entity
    {
        private readonly List<IDomainEvent> _domainEvents = new List<IDomainEvent>();

        protected AggregateRoot(Identity id) : base(id)
        {
        }

        protected void AddDomainEvent(IDomainEvent domainEvent) => _domainEvents.Add(domainEvent);

        /// Hands out the events collected since the last call and forgets them.
        public IReadOnlyList<IDomainEvent> PullDomainEvents()
        {
            // Copied before the list is cleared, so the returned events survive the Clear call.
            var domainEvents = _domainEvents.ToArray();
            _domainEvents.Clear();
            return domainEvents;
        }
    }
}
