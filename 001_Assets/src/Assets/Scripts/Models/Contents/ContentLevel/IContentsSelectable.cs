namespace Models.Contents.ContentLevel
{
    /// <summary>
    /// A contract for objects that track one selected content by index.
    /// </summary>
    public interface IContentsSelectable
    {
        bool IsContentSelected { get; }

        Content.Content SelectedContent { get; }

        int SelectedContentIndex { get; }

        void SelectContentAtIndex(int index);
    }
}
