/*
 * Builds a year's volumes, ordered by number, each with a grade created from its response. Chapter
 * groups are loaded later from a sections response. FromVolumesResponse applies no ownership
 * filter itself; ownership is checked when the chapter groups are loaded. The volume's grade is
 * passed down to every chapter group and chapter created beneath it, and IsProperGrade asks the
 * grade checker about that grade on each read.
 */
using System.Collections.Generic;
using System.Linq;
using static APIContents.BookVolumesResponse;
using Domain.Common;
using Models.Contents.Content.ChapterGroup;
using Models.Contents.Content.Year;
using Models.Contents.Grade;

namespace Models.Contents.Content.Volume
{
using Models.Contents.OwnBookContents;
public class Volume : ContentWithParentChildren<Year.Year, ChapterGroup.ChapterGroup>, IContentChildrenLoadable, IContentGradable
{
    public VolumeIdentity Id => (VolumeIdentity) base.Id;
    public bool IsChildrenLoaded => ContentChildren.Count > 0;
    public bool IsProperGrade => _gradeChecker.IsProperGradeForUser(Grade);
        
    private readonly GradeChecker _gradeChecker = new GradeChecker();
        
    internal Grade.Grade Grade { get; }

    private Volume(VolumeIdentity id, ContentName name, Year.Year year, Grade.Grade grade) : base(id, name, year, new ChapterGroup.ChapterGroup[0])
    {
        Grade = grade;
    }

    public static Volume[] FromVolumesResponse(IReadOnlyList<BookVolumeResponse> bookVolumeResponses, Year.Year year)
    {
        // Volumes are sorted by Number only, and OrderBy is stable, so volumes with equal numbers
        // keep their response order.
        return bookVolumeResponses.OrderBy(bookVolumeResponse => bookVolumeResponse.Number)
            .Select(bookVolumeResponse => FromVolumeResponse(bookVolumeResponse, year))
            .ToArray();
    }

    private static Volume FromVolumeResponse(BookVolumeResponse bookVolumeResponse, Year.Year year)
    {
        var id = VolumeIdentity.Create(bookVolumeResponse.Id, bookVolumeResponse.ObfuscatedId);
        var name = ContentName.Create(bookVolumeResponse.Name);
        var grade = Models.Contents.Grade.Grade.Create(bookVolumeResponse.Grade);
        return new Volume(id, name, year, grade);
    }

    public void LoadChildrenFromContentsResponse(APIContents.ContentsResponse contentsResponse, OwnBookContents ownBookContents)
    {
        // The cast requires a SectionsResponse. The resulting groups take this volume as parent
        // and use its grade.
        var chapterGroupsResponse = (APIContents.SectionsResponse) contentsResponse;

        ContentChildren = ChapterGroup.ChapterGroup.FromChapterGroupsResponse(chapterGroupsResponse, this, ownBookContents);
    }
}

public class VolumeIdentity : ContentIdentity
{
    public override string ObfuscatedId { get; }

    private VolumeIdentity(long id, string obfuscatedId) : base(id)
    {
        ObfuscatedId = obfuscatedId;
    }

    public static VolumeIdentity Create(long id, string obfuscatedId)
    {
        Contracts.Require(! string.IsNullOrEmpty(obfuscatedId), "Obfuscated Id cannot be null or empty");
        return new VolumeIdentity(id, obfuscatedId);
    }
}
}
