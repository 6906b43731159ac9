/*
 * Contracts for objects that load a list of contents, report whether they are loaded, and clear
 * them. The generic form only tags the content type.
 */
using System.Collections.Generic;

namespace Models.Contents.ContentLevel
{
    public interface IContentsLoadable
    {
        bool IsContentsLoaded { get; }

        void LoadContents(IReadOnlyList<Content.Content> contents);

        void ClearContents();
    }

    public interface IContentsLoadable<T> : IContentsLoadable where T : Content.Content
    {
    }
}
