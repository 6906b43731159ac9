/*
 * Content level for publishers that keeps its list and current selection in an immutable
 * ContentsSelector. Loading, clearing and selecting each reassign the selector from the value they
 * get back. Loaded and selected state are read from the selector: loaded means a non-empty list,
 * and selected means SelectedContent is not a NoneContent.
 */
namespace Models.Contents.ContentLevel.Publisher
{
    using Content.Publisher;
    using System.Collections.Generic;
    using System.Linq;

    public class PublisherContentLevel : ContentLevel<Content.Publisher.Publisher>,
        IContentsLoadable<Content.Publisher.Publisher>, IContentsSelectable
    {
        private const string ContentLevelName = "Publisher";

        private ContentsSelector<Content.Publisher.Publisher> ContentsSelector { get; set; }

        protected override IReadOnlyList<Content.Publisher.Publisher> LevelContents => ContentsSelector.Contents;
        public int SelectedContentIndex => ContentsSelector.SelectedContentIndex;
        public Content.Content SelectedContent => ContentsSelector.SelectedContent;
        public bool IsContentsLoaded => LevelContents.Count > 0;
        public bool IsContentSelected => !SelectedContent.IsNone;

        private PublisherContentLevel() : base(PublisherLevelIdentity.Create(), ContentLevelName) =>
            ContentsSelector = Models.Contents.ContentLevel.ContentsSelector<Content.Publisher.Publisher>.Empty;

        public static PublisherContentLevel Create() => new PublisherContentLevel();

        public void LoadContents(IReadOnlyList<Content.Content> contents)
        {
            // The array is built before LoadContents runs, so an element that is not a Publisher
            // throws and leaves the current selector unchanged.
            var publishers = contents.Select(content => (Content.Publisher.Publisher) content).ToArray();
            LoadContents(publishers);
        }

        public void LoadContents(IReadOnlyList<Content.Publisher.Publisher> contents) =>
            ContentsSelector = ContentsSelector.LoadContents(contents);

        /// <summary>
        /// Resets to the Empty selector rather than loading an empty list.
        /// </summary>
        public void ClearContents() =>
            ContentsSelector = Models.Contents.ContentLevel.ContentsSelector<Content.Publisher.Publisher>.Empty;

        public void SelectContentAtIndex(int index) =>
            ContentsSelector = ContentsSelector.SelectContentAtIndex(index);
    }
}
