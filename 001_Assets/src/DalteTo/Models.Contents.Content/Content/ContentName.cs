/*
 * Value object wrapping a content's name string. Equality compares only Value, and both direct
 * creation and the explicit string conversion go through Create.
 */
namespace Models.Contents.Content
{
    using Domain;
    using CSharpFunctionalExtensions;
    using Domain.Common;
    using Modules.Core.Domain.Entities;
    using System.Collections.Generic;

    public class ContentName : ValueObject
    {
        public string Value { get; }

        private ContentName(string name) => Value = name;

        /// <summary>
        /// Requires a non-null name and routes an empty string to Empty; any other string,
        /// including whitespace, is kept as given.
        /// </summary>
        public static ContentName Create(string name)
        {
            Contracts.Require(name != null, "Content name should not be null");
            return name == string.Empty ? Empty : new ContentName(name);
        }

        public static ContentName Empty => new ContentName(string.Empty);

        public static implicit operator string(ContentName contentName) => contentName.Value;
        public static explicit operator ContentName(string name) => Create(name);

        protected override IEnumerable<object> GetEqualityComponents()
        {
            yield return Value;
        }
    }
}
