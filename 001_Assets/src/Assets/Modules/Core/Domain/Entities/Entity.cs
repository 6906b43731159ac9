/*
 * Base for entities that are compared by identity: two entities are equal when their runtime types
 * match and their Ids are equal.
 */
namespace Modules.Core.Domain.Entities
{
    public abstract class Entity
    {
        public Identity Id { get; }

        protected Entity(Identity id)
        {
            Id = id;
        }

        public override bool Equals(object obj) =>
            obj is Entity other && other.GetType() == GetType() && Equals(other.Id, Id);

        public override int GetHashCode() => Id.GetHashCode();

        /// <summary>
        /// Two nulls are equal; null and a non-null entity are not.
        /// </summary>
        public static bool operator ==(Entity a, Entity b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(Entity a, Entity b) => !(a == b);
    }
}
