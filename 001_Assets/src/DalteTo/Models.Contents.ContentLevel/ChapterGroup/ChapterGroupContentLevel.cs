/*
 * Holds the loaded chapter groups for one content level and layers a ChapterSearcher over them.
 * Groups are stored whole, but every read goes through LevelContents, which keeps only the groups
 * whose HasSearchedChapters accepts the current searcher. Chapter lists are then flattened from
 * those groups and filtered again by the searcher. The searcher is immutable, so each search
 * method swaps in the new instance it returns.
 */
namespace Models.Contents.ContentLevel.ChapterGroup
{
    using Content.Chapter;
    using Content.ChapterGroup;
    using System.Collections.Generic;
    using System.Linq;

    public class ChapterGroupContentLevel : ContentLevel<Content.ChapterGroup.ChapterGroup>,
        IContentsLoadable<Content.ChapterGroup.ChapterGroup>
    {
        private const string ContentLevelName = "ChapterGroup";

        private IReadOnlyList<Content.ChapterGroup.ChapterGroup> ChapterGroups { get; set; }
        public ChapterSearcher ChapterSearcher { get; private set; }

        /// <summary>
        /// Concatenates each visible group's ContentChildren in group order; for example, groups
        /// with chapters [a,b] and [c] give [a,b,c].
        /// </summary>
        private IReadOnlyList<Content.Chapter.Chapter> AllChapters =>
            LevelContents.Aggregate(new Content.Chapter.Chapter[0],
                (chapters, chapterGroup) => chapters.Concat(chapterGroup.ContentChildren).ToArray()).ToArray();

        protected override IReadOnlyList<Content.ChapterGroup.ChapterGroup> LevelContents =>
            ChapterGroups.Where(chapterGroup => chapterGroup.HasSearchedChapters(ChapterSearcher)).ToArray();
        /// <summary>
        /// Uses the filtered list, so it is false when groups are loaded but none passes the
        /// current search.
        /// </summary>
        public bool IsContentsLoaded => LevelContents.Count > 0;
        /// <summary>
        /// Also true when no chapter matches the search.
        /// </summary>
        public bool IsAllChaptersFinished => UnFinishedChapters.Count == 0;

        /// <summary>
        /// First throws InvalidOperationException when no searched chapter has this id, and that
        /// includes chapters hidden by the search.
        /// </summary>
        public Content.Chapter.Chapter GetChapter(ChapterIdentity chapterId) =>
            Chapters.First(chapter => chapter.Id == chapterId);

        public IReadOnlyList<ChapterIdentity> ChapterIdentities => Chapters.Select(chapter => chapter.Id).ToArray();

        public IReadOnlyList<ChapterIdentity> UnFinishedChapterIdentities =>
            UnFinishedChapters.Select(chapter => chapter.Id).ToArray();

        public IReadOnlyList<Content.Chapter.Chapter> Chapters => ChapterSearcher.SearchedChapters(AllChapters);

        public IReadOnlyList<Content.Chapter.Chapter> UnFinishedChapters =>
            Chapters.Where(chapter => chapter.FinishRatio.IsNotFinished).ToArray();

        private ChapterGroupContentLevel() : base(ChapterGroupLevelIdentity.Create(), ContentLevelName)
        {
            ChapterGroups = new Content.ChapterGroup.ChapterGroup[0];
            ChapterSearcher = Models.Contents.ContentLevel.ChapterGroup.ChapterSearcher.Empty;
        }

        public static ChapterGroupContentLevel Create() => new ChapterGroupContentLevel();

        public void LoadContents(IReadOnlyList<Content.Content> contents)
        {
            // The array is built before the assignment, so an element that is not a ChapterGroup
            // throws and leaves the previous groups in place.
            var chapterContents = contents.Select(content => (Content.ChapterGroup.ChapterGroup) content).ToArray();
            LoadContents(chapterContents);
        }

        public void LoadContents(IReadOnlyList<Content.ChapterGroup.ChapterGroup> contents) => ChapterGroups = contents;

        public void ClearContents() => ChapterGroups = new Content.ChapterGroup.ChapterGroup[0];

        public void ActivateChapterSearcher() => ChapterSearcher = ChapterSearcher.Activate();
        public void DeActivateChapterSearcher() => ChapterSearcher = ChapterSearcher.DeActivate();
        public void SearchChapters(string keyword) => ChapterSearcher = ChapterSearcher.Search(keyword);
        public void CancelSearch() => ChapterSearcher = ChapterSearcher.CancelSearch();
    }
}
