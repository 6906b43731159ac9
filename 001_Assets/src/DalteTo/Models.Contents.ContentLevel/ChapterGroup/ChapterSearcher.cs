/*
 * Immutable search state for chapters, made of an activation flag and a keyword. Each transition
 * requires its Can property through Contracts.Require and returns a new instance. Filtering
 * applies only while the searcher is activated and the keyword is non-empty.
 */
namespace Models.Contents.ContentLevel.ChapterGroup
{
    using CSharpFunctionalExtensions;
    using Domain.Common;
    using Models.Contents.Content.Chapter;
    using System.Collections.Generic;
    using System.Linq;

    public class ChapterSearcher : ValueObject
    {
        public bool IsActivated { get; }
        public string Keyword { get; }

        public bool IsSearching => !IsKeywordEmpty;
        
        /// <summary>
        /// Matching uses string.Contains, which is ordinal and case-sensitive, so the keyword "alg"
        /// keeps "algebra" but not "Algebra"; when not filtering, the input list is returned as is.
        /// </summary>
        public IReadOnlyList<Chapter> SearchedChapters(IReadOnlyList<Chapter> chapters) =>
            IsActivated && IsSearching ? chapters.Where(chapter => ((string) chapter.Name).Contains(Keyword)).ToArray() : chapters;

        public bool CanActivate => !IsActivated;
        /// <summary>
        /// Deactivation is blocked while a keyword is set, so a search must be cancelled or cleared
        /// first.
        /// </summary>
        public bool CanDeActivate => IsActivated && !IsSearching;

        public bool CanSearch(string keyword) => IsActivated && keyword != null;

        public bool CanCancelSearch => IsActivated && IsSearching;

        private bool IsKeywordEmpty => string.IsNullOrEmpty(Keyword);

        private ChapterSearcher(bool isActivated, string keyword)
        {
            IsActivated = isActivated;
            Keyword = keyword;
        }
        
        public ChapterSearcher Activate()
        {
            Contracts.Require(CanActivate, "Cannot activate chapter searcher twice");
            return new ChapterSearcher(true, Keyword);
        }

        public ChapterSearcher DeActivate()
        {
            Contracts.Require(CanDeActivate, "Can only deactivate chapter searcher while activated and not searching");
            return new ChapterSearcher(false, Keyword);
        }

        public ChapterSearcher Search(string keyword)
        {
            Contracts.Require(CanSearch(keyword), "Can only search while activated and keyword cannot be null");
            // An empty keyword is allowed and leaves the searcher activated but not searching,
            // which also permits DeActivate.
            return new ChapterSearcher(IsActivated, keyword);
        }

        public ChapterSearcher CancelSearch()
        {
            Contracts.Require(CanCancelSearch, "Can only search while activated and searching");
            // Returns Empty, so cancelling also deactivates the searcher instead of only clearing
            // the keyword.
            return Empty;
        }

        public static  ChapterSearcher Empty => new ChapterSearcher(false, string.Empty);

        protected override IEnumerable<object> GetEqualityComponents()
        {
            yield return IsActivated;
            yield return Keyword;
        }
    }
}
