/*
 * Builds a volume's chapter groups from a sections response. Only sections the user owns are kept,
 * ordered by number and then by name. A section with sub-sections becomes a named group with one
 * chapter per sub-section. A section without them becomes an unnamed group, flagged as
 * single-chapter, whose only chapter is built from the section itself. Each group is created with
 * an empty chapter array first, so its chapters can take it as parent, and the real chapters are
 * assigned afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using Models.Contents.Content.Chapter;
using Models.Contents.Content.Volume;
using Models.Contents.ContentLevel.ChapterGroup;
using Models.Contents.Grade;

namespace Models.Contents.Content.ChapterGroup
{
using Models.Contents.OwnBookContents;
public class ChapterGroup : ContentWithParentChildren<Volume.Volume, Chapter.Chapter>
{
    public ChapterGroupIdentity Id => (ChapterGroupIdentity) base.Id;
    public bool IsSingleChapter { get; }

    /// <summary>
    /// Runs the full search only to test for a non-empty result, so the list is rebuilt on each
    /// call.
    /// </summary>
    public bool HasSearchedChapters(ChapterSearcher chapterSearcher) => SearchedChapters(chapterSearcher).Count > 0;

    public IReadOnlyList<Chapter.Chapter> SearchedChapters(ChapterSearcher chapterSearcher)
    {
        return chapterSearcher.SearchedChapters(ContentChildren);
    }
        
    internal Grade.Grade Grade { get; }
        
    private ChapterGroup(ChapterGroupIdentity id, ContentName name, Volume.Volume volume, IReadOnlyList<Chapter.Chapter> chapters, bool isSingleChapter, Grade.Grade grade) : base(id, name, volume, chapters)
    {
        Grade = grade;
        IsSingleChapter = isSingleChapter;
    }

    public static ChapterGroup[] FromChapterGroupsResponse(APIContents.SectionsResponse chapterGroupsResponse, Volume.Volume volume, OwnBookContents ownBookContents)
    {
        // Ownership is checked per section against the key set carried by the whole response.
        // ThenBy on name only breaks ties between equal numbers.
        return chapterGroupsResponse.AllSections
            .Where(chapterGroupResponse => ownBookContents.IsOwned(chapterGroupResponse.OwnContentKey, chapterGroupsResponse.OwnContentKeys))
            .OrderBy(chapterGroupResponse => chapterGroupResponse.Number)
            .ThenBy(chapterGroupResponse => chapterGroupResponse.Name)
            .Select(chapterGroupResponse => FromChapterResponse(chapterGroupResponse, volume))
            .ToArray();
    }

    private static ChapterGroup FromChapterResponse(APIContents.SectionsResponse.SectionResponse sectionResponse, Volume.Volume volume)
    {
        // A null SubSections selects the single-chapter form. An empty but non-null list gives a
        // named group with no chapters.
        if (sectionResponse.SubSections != null)
        {
            return CreateWithChapters(sectionResponse, volume);
        }
            
        return CreateWithSingleChapter(sectionResponse, volume);
    }

    private static ChapterGroup CreateWithSingleChapter(APIContents.SectionsResponse.SectionResponse sectionResponse, Volume.Volume volume)
    {
        var id = ChapterGroupIdentity.Create(sectionResponse.Id);
        // The group gets an empty name; the section's name is used by its single chapter instead.
        var name = ContentName.Empty;
        var chapterGroup = new ChapterGroup(id, name, volume, new Chapter.Chapter[0], true, volume.Grade);
            
        var chapter = Chapter.Chapter.FromChapterResponse(sectionResponse, chapterGroup);

        chapterGroup.ContentChildren = new []{chapter};
            
        return chapterGroup;
    }

    private static ChapterGroup CreateWithChapters(APIContents.SectionsResponse.SectionResponse sectionResponse, Volume.Volume volume)
    {
        var id = ChapterGroupIdentity.Create(sectionResponse.Id);
        var name = ContentName.Create(sectionResponse.Name);
        var chapterGroup = new ChapterGroup(id, name, volume, new Chapter.Chapter[0], false, volume.Grade);

        // Sub-sections are ordered by number only. Each chapter takes this group as parent and
        // inherits the volume's grade through it.
        var chapters = sectionResponse.SubSections
            .OrderBy(chapterResponse => chapterResponse.Number)
            .Select(chapterResponse => Chapter.Chapter.FromChapterResponse(chapterResponse, chapterGroup))
            .ToArray();

        chapterGroup.ContentChildren = chapters;

        return chapterGroup;
    }
}

public class ChapterGroupIdentity : ContentIdentity
{
    private ChapterGroupIdentity(long id) : base(id){}

    public static ChapterGroupIdentity Create(long id)
    {
        return new ChapterGroupIdentity(id);
    }
}
}
