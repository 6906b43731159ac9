/*
 * Builds the owned subjects under a publisher and later loads their years from a book volumes
 * response. Each subject starts with no years. LoadChildrenFromContentsResponse casts its argument
 * to BookVolumesResponse and hands it to Year.FromVolumesResponse, passing this subject as parent
 * along with the ownership data. IsChildrenLoaded only means at least one year exists, so an empty
 * result leaves the subject reading as not loaded.
 */
using System.Linq;
using static APIContents.SubjectsResponse;
using Domain.Common;
using Models.Contents.Content.Publisher;

namespace Models.Contents.Content.Subject
{
using Models.Contents.OwnBookContents;
public class Subject : ContentWithParentChildren<Publisher.Publisher, Year.Year>, IContentChildrenLoadable
{
    public SubjectIdentity Id => (SubjectIdentity) base.Id;
    public bool IsChildrenLoaded => ContentChildren.Count > 0;
        
    private Subject(SubjectIdentity id, ContentName name, Publisher.Publisher publisher) : base(id, name, publisher, new Year.Year[0])
    {
    }

    public static Subject[] FromSubjectsResponse(APIContents.SubjectsResponse subjectsResponse, Publisher.Publisher publisher, OwnBookContents ownBookContents)
    {
        return subjectsResponse.AllSubjects
            .Where(subjectResponse => ownBookContents.IsOwned(subjectResponse.OwnContentKey, subjectsResponse.OwnContentKeys))
            .Select(subjectResponse => FromSubjectResponse(subjectResponse, publisher))
            .ToArray();
    }

    private static Subject FromSubjectResponse(SubjectResponse subjectResponse, Publisher.Publisher publisher)
    {
        var id = SubjectIdentity.Create(subjectResponse.Id, subjectResponse.ObfuscatedId);
        var name = ContentName.Create(subjectResponse.Name);
        return new Subject(id, name, publisher);
    }

    public void LoadChildrenFromContentsResponse(APIContents.ContentsResponse contentsResponse, OwnBookContents ownBookContents)
    {
        // Any response type other than BookVolumesResponse makes this cast throw.
        var bookVolumesResponse = (APIContents.BookVolumesResponse) contentsResponse;

        ContentChildren = Year.Year.FromVolumesResponse(bookVolumesResponse, this, ownBookContents);
    }
}

public class SubjectIdentity : ContentIdentity
{
    public override string ObfuscatedId { get; }

    private SubjectIdentity(long id, string obfuscatedId) : base(id)
    {
        ObfuscatedId = obfuscatedId;
    }

    public static SubjectIdentity Create(long id, string obfuscatedId)
    {
        Contracts.Require(! string.IsNullOrEmpty(obfuscatedId), "Obfuscated Id cannot be null or empty");
        return new SubjectIdentity(id, obfuscatedId);
    }
}
}
