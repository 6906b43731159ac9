/*
 * A numeric identity held as a value object, so identities with the same Id compare equal. It
 * converts explicitly to long.
 */
using System.Collections.Generic;
using CSharpFunctionalExtensions;

namespace Modules.Core.Domain.Entities
{
    public abstract class Identity : ValueObject
    {
        public long Id { get; }

        protected Identity(long id)
        {
            Id = id;
        }

        /// <summary>
        /// Dereferences the identity, so casting a null Identity throws NullReferenceException.
        /// </summary>
        public static explicit operator long(Identity identity) => identity.Id;

        public override string ToString() => Id.ToString();

        protected override IEnumerable<object> GetEqualityComponents()
        {
            yield return Id;
        }
    }
}
