/*
 * Immutable cursor over an ordered list of content levels that tracks which one is current.
 * Queries report the next and previous levels whose contents are available, and whether a level
 * may be chosen. Each Select method checks CanSelectIndex and returns a new navigator over the
 * same list rather than changing this one. Equality compares the current index and each level in
 * order.
 */
using System.Collections.Generic;
using System.Linq;
using CSharpFunctionalExtensions;
using Domain.Common;

namespace Models.Contents.ContentLevel
{
    public class ContentLevelNavigator : ValueObject
    {
        /// <summary>
        /// Sentinel returned by Array.FindIndex and FindLastIndex when no level matches.
        /// </summary>
        private const int NoAvailableContentLevelIndex = -1;

        public IReadOnlyList<ContentLevel> ContentLevels { get; }

        /// <summary>
        /// Levels after the current one: for levels [A, B, C] with current index 0 it yields [B,
        /// C].
        /// </summary>
        public IReadOnlyList<ContentLevel> BelowContentLevels =>
            ContentLevels
                .Where((_, index) => index > CurrentContentLevelIndex)
                .ToArray();

        /// <summary>
        /// These indexers do not check range, so guard them with the matching Has properties.
        /// </summary>
        public ContentLevel CurrentContentLevel => ContentLevels[CurrentContentLevelIndex];
        public ContentLevel NextContentLevel => ContentLevels[NextContentLevelIndex];
        public ContentLevel NextAvailableContentLevel => ContentLevels[NextAvailableContentLevelIndex];
        public int CurrentContentLevelIndex { get; }

        public bool HasNextContentLevel => CanGoToIndex(NextContentLevelIndex);

        public bool HasNextAvailableContentLevel =>
            HasNextContentLevel && (NextAvailableContentLevelIndex != NoAvailableContentLevelIndex);

        public bool HasPrevAvailableContentLevel =>
            HasPrevContentLevel && (PrevAvailableContentLevelIndex != NoAvailableContentLevelIndex);

        public bool CanSelectNextContentLevel => CanSelectIndex(NextAvailableContentLevelIndex);
        public bool CanSelectPrevContentLevel => CanSelectIndex(PrevAvailableContentLevelIndex);

        /// <summary>
        /// A level is selectable when it is not the current one, lies in range, is loadable and
        /// loaded, and has available contents. It must also either be the first level or have a
        /// previous level with a selected content. Example: with levels [A, B, C] at index 0, index
        /// 2 needs C loaded and available and B selected, even though B is skipped over.
        /// </summary>
        public bool CanSelectIndex(int index) =>
            index != CurrentContentLevelIndex
            && CanGoToIndex(index)
            && IsContentLevelContentsLoaded(ContentLevels[index])
            && ContentLevels[index].IsContentsAvailable
            && (CanGoToIndex(PrevIndex(index)) == false ||
                IsContentLevelContentSelected(ContentLevels[PrevIndex(index)]));

        public IReadOnlyList<bool> IsContentLevelsSelected =>
            ContentLevels
                .Select((_, index) => index == CurrentContentLevelIndex)
                .ToArray();

        public IReadOnlyList<bool> IsContentLevelsNavigatable =>
            ContentLevels
                .Select((_, index) =>
                    index == CurrentContentLevelIndex
                    || CanSelectIndex(index))
                .ToArray();


        private bool HasPrevContentLevel => CanGoToIndex(PrevContentLevelIndex);

        /// <summary>
        /// Searches from the index after the current one. For [A, B, C] at 0, with B unavailable
        /// and C available, it returns 2.
        /// </summary>
        private int NextAvailableContentLevelIndex => System.Array.FindIndex(ContentLevels.ToArray(),
            NextContentLevelIndex, (ContentLevel contentLevel) => contentLevel.IsContentsAvailable);

        /// <summary>
        /// Searches only when a previous index exists, so FindLastIndex never starts at -1. The
        /// search walks backwards from the previous index.
        /// </summary>
        private int PrevAvailableContentLevelIndex => HasPrevContentLevel
            ? System.Array.FindLastIndex(ContentLevels.ToArray(),
                PrevContentLevelIndex, (ContentLevel contentLevel) => contentLevel.IsContentsAvailable)
            : NoAvailableContentLevelIndex;

        private int NextContentLevelIndex => CurrentContentLevelIndex + 1;

        private int PrevContentLevelIndex => CurrentContentLevelIndex - 1;

        private bool CanGoToIndex(int index) => index >= 0 && index < ContentLevels.Count;

        private int PrevIndex(int index) => index - 1;

        /// <summary>
        /// A level that does not implement the interface counts as not loaded rather than failing
        /// the cast.
        /// </summary>
        private static bool IsContentLevelContentsLoaded(ContentLevel level) =>
            level.IsContentsLoadable() && level.AsLoadable().IsContentsLoaded;

        private static bool IsContentLevelContentSelected(ContentLevel level) =>
            level.IsContentsSelectable() && level.AsSelectable().IsContentSelected;

        public ContentLevelNavigator SelectNextContentLevel() =>
            SelectContentLevelAtIndex(NextAvailableContentLevelIndex);

        public ContentLevelNavigator SelectPrevContentLevel() =>
            SelectContentLevelAtIndex(PrevAvailableContentLevelIndex);

        public ContentLevelNavigator SelectContentLevelAtIndex(int index)
        {
            Contracts.Require(CanSelectIndex(index), $"Can not select content level at index {index}");
            return new ContentLevelNavigator(ContentLevels, index);
        }

        private ContentLevelNavigator(IReadOnlyList<ContentLevel> contentLevels, int currentContentLevelIndex)
        {
            ContentLevels = contentLevels;
            CurrentContentLevelIndex = currentContentLevelIndex;
        }

        /// <summary>
        /// Starts at index 0 without checking CanSelectIndex, so the first level is current
        /// whatever its load state.
        /// </summary>
        public static ContentLevelNavigator FromContentLevels(IReadOnlyList<ContentLevel> contentLevels)
        {
            Contracts.Require(contentLevels != null, "Content levels cannot be null");
            Contracts.Require(contentLevels.Count > 0, "Content level should be greater than zero");

            return new ContentLevelNavigator(contentLevels, 0);
        }

        protected override IEnumerable<object> GetEqualityComponents()
        {
            yield return CurrentContentLevelIndex;
            foreach (var contentLevel in ContentLevels) yield return contentLevel;
        }
    }
}
