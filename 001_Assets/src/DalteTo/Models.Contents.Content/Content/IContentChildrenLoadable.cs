/*
 * Declares the contract for content that fills in its children from a contents response.
 */
namespace Models.Contents.Content
{
    public interface IContentChildrenLoadable
    {
        bool IsChildrenLoaded { get; }

        void LoadChildrenFromContentsResponse(APIContents.ContentsResponse contentsResponse,
            OwnBookContents.OwnBookContents ownBookContents);
    }
}
