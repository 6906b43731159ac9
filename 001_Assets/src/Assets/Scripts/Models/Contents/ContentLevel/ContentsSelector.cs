/*
 * Immutable holder of a content list and the index of the selected item, where -1 means nothing is
 * selected. Loading and selecting return new selectors. Equality compares the selected index and
 * each content in order.
 */
using System.Collections.Generic;
using CSharpFunctionalExtensions;
using Domain.Common;

namespace Models.Contents.ContentLevel
{
    public class ContentsSelector<T> : ValueObject where T : Content.Content
    {
        private const int NoSelectedContentIndex = -1;

        public IReadOnlyList<T> Contents { get; }

        /// <summary>
        /// Gives Content.None rather than indexing when nothing is selected.
        /// </summary>
        public Content.Content SelectedContent =>
            SelectedContentIndex != NoSelectedContentIndex
                ? Contents[SelectedContentIndex]
                : Content.Content.None;

        public int SelectedContentIndex { get; }

        /// <summary>
        /// Uses only the new list: the current contents and selection are dropped, and the result
        /// starts with nothing selected.
        /// </summary>
        public ContentsSelector<T> LoadContents(IReadOnlyList<T> contents)
        {
            Contracts.Require(contents != null, "Contents cannot be null");
            return new ContentsSelector<T>(contents, NoSelectedContentIndex);
        }

        public ContentsSelector<T> SelectContentAtIndex(int index)
        {
            // On an empty selector any index fails this check, and the message then reads between
            // 0 and -1.
            Contracts.Require(index >= 0 && index < Contents.Count,
                $"Content index {index} should be between 0 and {Contents.Count - 1}");

            return new ContentsSelector<T>(Contents, index);
        }


        private ContentsSelector(IReadOnlyList<T> contents, int selectedContentIndex)
        {
            Contents = contents;
            SelectedContentIndex = selectedContentIndex;
        }

        public static ContentsSelector<T> Empty => new ContentsSelector<T>(new T[0], NoSelectedContentIndex);

        protected override IEnumerable<object> GetEqualityComponents()
        {
            yield return SelectedContentIndex;
            foreach (var content in Contents) yield return content;
        }
    }
}
