/*
 * Content level for subjects that stores its list and current selection in an immutable
 * ContentsSelector. Every change reassigns the property from the selector returned by the call.
 * Loaded means the selector's list is non-empty, and selected means its SelectedContent is not a
 * NoneContent.
 */
namespace Models.Contents.ContentLevel.Subject
{
    using Content.Subject;
    using System.Collections.Generic;
    using System.Linq;

    public class SubjectContentLevel : ContentLevel<Content.Subject.Subject>, IContentsLoadable<Content.Subject.Subject>,
        IContentsSelectable
    {
        private const string ContentLevelName = "Subject";

        private ContentsSelector<Content.Subject.Subject> ContentsSelector { get; set; }

        protected override IReadOnlyList<Content.Subject.Subject> LevelContents => ContentsSelector.Contents;
        public int SelectedContentIndex => ContentsSelector.SelectedContentIndex;
        public Content.Content SelectedContent => ContentsSelector.SelectedContent;
        public bool IsContentsLoaded => LevelContents.Count > 0;
        public bool IsContentSelected => !SelectedContent.IsNone;

        private SubjectContentLevel() : base(SubjectLevelIdentity.Create(), ContentLevelName) =>
            ContentsSelector = Models.Contents.ContentLevel.ContentsSelector<Content.Subject.Subject>.Empty;

        public static SubjectContentLevel Create() => new SubjectContentLevel();

        public void LoadContents(IReadOnlyList<Content.Content> contents)
        {
            // Casting into an array happens before the selector is touched, so a non-Subject
            // element throws and keeps the existing selector.
            var subjects = contents.Select(content => (Content.Subject.Subject) content).ToArray();
            LoadContents(subjects);
        }

        public void LoadContents(IReadOnlyList<Content.Subject.Subject> contents) =>
            ContentsSelector = ContentsSelector.LoadContents(contents);

        /// <summary>
        /// Swaps in the Empty selector instead of loading an empty list.
        /// </summary>
        public void ClearContents() =>
            ContentsSelector = Models.Contents.ContentLevel.ContentsSelector<Content.Subject.Subject>.Empty;

        public void SelectContentAtIndex(int index) =>
            ContentsSelector = ContentsSelector.SelectContentAtIndex(index);
    }
}
