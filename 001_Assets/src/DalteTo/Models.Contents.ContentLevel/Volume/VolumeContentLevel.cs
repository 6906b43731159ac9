/*
 * Content level for volumes whose list and current selection live in an immutable
 * ContentsSelector. Each load, clear or select reassigns the property from the selector the call
 * returns. Loaded means the selector's list is non-empty, and selected means SelectedContent is
 * not a NoneContent.
 */
namespace Models.Contents.ContentLevel.Volume
{
    using Models.Contents.Content.Volume;
    using System.Collections.Generic;
    using System.Linq;

    public class VolumeContentLevel : ContentLevel<Content.Volume.Volume>, IContentsLoadable<Content.Volume.Volume>, IContentsSelectable
    {
        private const string ContentLevelName = "Volume";

        private ContentsSelector<Content.Volume.Volume> ContentsSelector { get; set; }

        protected override IReadOnlyList<Content.Volume.Volume> LevelContents => ContentsSelector.Contents;
        public int SelectedContentIndex => ContentsSelector.SelectedContentIndex;
        public Content.Content SelectedContent => ContentsSelector.SelectedContent;
        public bool IsContentsLoaded => LevelContents.Count > 0;
        public bool IsContentSelected => !SelectedContent.IsNone;

        private VolumeContentLevel() : base(VolumeLevelIdentity.Create(), ContentLevelName) =>
            ContentsSelector = Models.Contents.ContentLevel.ContentsSelector<Content.Volume.Volume>.Empty;

        public static VolumeContentLevel Create() => new VolumeContentLevel();

        public void LoadContents(IReadOnlyList<Content.Content> contents)
        {
            // The cast array is completed before loading, so any element that is not a Volume
            // throws and the current selector stays as it was.
            var volumes = contents.Select(content => (Content.Volume.Volume) content).ToArray();
            LoadContents(volumes);
        }

        public void LoadContents(IReadOnlyList<Content.Volume.Volume> contents) =>
            ContentsSelector = ContentsSelector.LoadContents(contents);

        /// <summary>
        /// Uses the Empty selector rather than loading an empty list.
        /// </summary>
        public void ClearContents() =>
            ContentsSelector = Models.Contents.ContentLevel.ContentsSelector<Content.Volume.Volume>.Empty;

        public void SelectContentAtIndex(int index) =>
            ContentsSelector = ContentsSelector.SelectContentAtIndex(index);
    }
}
