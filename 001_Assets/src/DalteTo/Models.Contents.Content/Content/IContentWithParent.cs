/*
 * Declares empty marker interfaces, plain and generic, for content with a parent.
 */
namespace Models.Contents.Content
{
    public interface IContentWithParent
    {
    }

    public interface IContentWithParent<T> : IContentWithParent where T : Content
    {
    }
}
