/*
 * Declares content exposing whether it is available to choose.
 */
namespace Models.Contents.Content
{
    public interface IContentOptional
    {
        bool IsAvailable { get; }
    }
}
