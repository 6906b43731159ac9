/*
 * Declares content with a read-only children list, plus a generic marker naming the child type.
 */
namespace Models.Contents.Content
{
    using System.Collections.Generic;

    public interface IContentWithChildren
    {
        IReadOnlyList<Content> Children { get; }
    }

    public interface IContentWithChildren<T> : IContentWithChildren where T : Content
    {
    }
}
