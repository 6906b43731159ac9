/*
 * Holds the set of owned content keys from an API response and answers ownership questions for a
 * content key given its siblings. Equality runs over the stored keys in dictionary enumeration
 * order.
 */
using System.Collections.Generic;
using System.Linq;
using CSharpFunctionalExtensions;
using Domain.Common;

namespace Models.Contents.OwnBookContents
{
    public class OwnBookContents : ValueObject
    {
        private readonly Dictionary<string, bool> _ownBookContents = new Dictionary<string, bool>();

        private OwnBookContents(IReadOnlyList<string> ownBookContents)
        {
            foreach (var ownBookContent in ownBookContents)
            {
                _ownBookContents.Add(ownBookContent, true);
            }
        }

        /// <summary>
        /// True when the key is stored, or when none of the sibling keys is stored. An empty
        /// sibling list therefore always yields true. Example with stored {"a"}: IsOwned("b",
        /// ["c"]) is true, and IsOwned("b", ["a"]) is false.
        /// </summary>
        public bool IsOwned(string ownContentKey, IReadOnlyList<string> siblingOwnContentKeys) =>
            IsContentOwned(ownContentKey) || IsAllSiblingsOwned(siblingOwnContentKeys);

        private bool IsContentOwned(string ownContentKey) => _ownBookContents.ContainsKey(ownContentKey);

        private bool IsContentNotOwned(string ownContentKey) => !IsContentOwned(ownContentKey);
        
        private bool IsAllSiblingsOwned(IReadOnlyList<string> siblingOwnContentKeys) => siblingOwnContentKeys.All(IsContentNotOwned);

        public static OwnBookContents FromOwnBookContentsResponse(APIContents.OwnBookContentsResponse ownBookContentsResponse)
        {
            Contracts.Require(ownBookContentsResponse != null, "Own book contents cannot be null");
         
            // Distinct is needed because Dictionary.Add throws on a repeated key. A null response
            // is rejected first.
            return new OwnBookContents(ownBookContentsResponse.OwnBookContents.Distinct().ToArray());
        }

        protected override IEnumerable<object> GetEqualityComponents()
        {
            foreach (var ownBookContent in _ownBookContents)
            {
                yield return ownBookContent.Key;
                yield return ownBookContent.Value;
            }
        }
    }
}
