/*
 * Year content level that keeps its state in a ContentsSelector of years, replacing that selector
 * on every load, clear or select. It reports loaded once the list is non-empty, and selected once
 * the selection is not Content.None.
 */
using System.Collections.Generic;
using System.Linq;

namespace Models.Contents.ContentLevel.Year
{
    public class YearContentLevel : ContentLevel<Content.Year.Year>, IContentsLoadable<Content.Year.Year>,
        IContentsLoadable, IContentsSelectable
    {
        private const string ContentLevelName = "Year";

        protected override IReadOnlyList<Content.Year.Year> LevelContents => ContentsSelector.Contents;

        private ContentsSelector<Content.Year.Year> ContentsSelector { get; set; }

        public int SelectedContentIndex => ContentsSelector.SelectedContentIndex;

        public Content.Content SelectedContent => ContentsSelector.SelectedContent;

        /// <summary>
        /// Loading an empty list leaves the level counted as not loaded.
        /// </summary>
        public bool IsContentsLoaded => LevelContents.Count > 0;

        public bool IsContentSelected => !SelectedContent.IsNone;

        public void LoadContents(IReadOnlyList<Content.Content> contents)
        {
            // Casts each item to Year; any other content type throws InvalidCastException.
            var years = contents.Select(content => (Content.Year.Year) content).ToArray();
            LoadContents(years);
        }

        /// <summary>
        /// Loading drops any previous selection, so IsContentSelected stays false until
        /// SelectContentAtIndex runs.
        /// </summary>
        public void LoadContents(IReadOnlyList<Content.Year.Year> contents)
        {
            ContentsSelector = ContentsSelector.LoadContents(contents);
        }

        public void ClearContents()
        {
            ContentsSelector = ContentsSelector<Content.Year.Year>.Empty;
        }

        public void SelectContentAtIndex(int index)
        {
            ContentsSelector = ContentsSelector.SelectContentAtIndex(index);
        }

        private YearContentLevel() : base(YearLevelIdentity.Create(), ContentLevelName)
        {
            ContentsSelector = ContentsSelector<Content.Year.Year>.Empty;
        }

        public static YearContentLevel Create() =>
            new YearContentLevel();
    }
}
