/*
 * Builds the owned publishers from a publishers response and fills each one's subjects later from
 * a contents response. A publisher starts with no subjects. LoadChildrenFromContentsResponse
 * expects a SubjectsResponse and replaces the children with the owned subjects. Loaded state is
 * inferred from having at least one child, so a load that yields no owned subjects still reads as
 * not loaded.
 */
using System.Linq;
using static APIContents.PublishersResponse;
using Domain.Common;
using Models.Contents.Content.Subject;

namespace Models.Contents.Content.Publisher
{
using Models.Contents.OwnBookContents;
public class Publisher : ContentWithChildren<Subject.Subject>, IContentChildrenLoadable
{
    public PublisherIdentity Id => (PublisherIdentity) base.Id;
    public bool IsChildrenLoaded => ContentChildren.Count > 0;
        
    private Publisher(PublisherIdentity id, ContentName name) : base(id, name, new Subject.Subject[0])
    {
    }

    public static Publisher[] FromPublishersResponse(APIContents.PublishersResponse publishersResponse, OwnBookContents ownBookContents)
    {
        return publishersResponse.AllPublishers
            .Where(publisherResponse => ownBookContents.IsOwned(publisherResponse.OwnContentKey, publishersResponse.OwnContentKeys))
            .Select(FromPublisherResponse)
            .ToArray();
    }

    private static Publisher FromPublisherResponse(PublisherResponse publisherResponse)
    {
        var id = PublisherIdentity.Create(publisherResponse.Id, publisherResponse.ObfuscatedId);
        var name = ContentName.Create(publisherResponse.Name);
        return new Publisher(id, name);
    }

    public void LoadChildrenFromContentsResponse(APIContents.ContentsResponse contentsResponse, OwnBookContents ownBookContents)
    {
        // A contents response of any other type makes this cast throw InvalidCastException.
        var subjectsResponse = (APIContents.SubjectsResponse) contentsResponse;

        ContentChildren = Subject.Subject.FromSubjectsResponse(subjectsResponse, this, ownBookContents);
    }
}

public class PublisherIdentity : ContentIdentity
{
    public override string ObfuscatedId { get; }

    private PublisherIdentity(long id, string obfuscatedId) : base(id)
    {
        ObfuscatedId = obfuscatedId;
    }

    public static PublisherIdentity Create(long id, string obfuscatedId)
    {
        Contracts.Require(! string.IsNullOrEmpty(obfuscatedId), "Obfuscated Id cannot be null or empty");
        return new PublisherIdentity(id, obfuscatedId);
    }
}
}
