/*
 * Models a chapter built from one section of an API response. Its identity, name and finish ratio
 * come from the response, and its grade is taken from the parent chapter group. FinishRatio wraps
 * a float that Create restricts to the range 0 to 1, and treats any value within 0.0001 of 1 as
 * finished. FinishRatio equality compares only the stored float.
 */
using System.Collections.Generic;
using CSharpFunctionalExtensions;
using Domain.Common;
using Models.Contents.Content.ChapterGroup;
using Models.Contents.Grade;

namespace Models.Contents.Content.Chapter
{
public class Chapter : ContentWithParent<ChapterGroup.ChapterGroup>, IContentGradable
{
    private readonly GradeChecker _gradeChecker = new GradeChecker();
        
    public ChapterIdentity Id => (ChapterIdentity) base.Id;
    public FinishRatio FinishRatio { get; }
    /// <summary>
    /// Evaluated on every read, with the chapter's grade passed to the grade checker.
    /// </summary>
    public bool IsProperGrade => _gradeChecker.IsProperGradeForUser(Grade);
    
    internal Grade.Grade Grade { get; }

    private Chapter(ChapterIdentity id, ContentName name, ChapterGroup.ChapterGroup chapterGroup, FinishRatio finishRatio, Grade.Grade grade) : base(id, name, chapterGroup)
    {
        FinishRatio = finishRatio;
        Grade = grade;
    }

    public static Chapter FromChapterResponse(APIContents.SectionsResponse.SectionResponse sectionResponse, ChapterGroup.ChapterGroup chapterGroup)
    {
        var id = ChapterIdentity.Create(sectionResponse.Id);
        var name = ContentName.Create(sectionResponse.Name);
        var finishRatio = FinishRatio.Create(sectionResponse.FinishRatio);
        // The grade is taken from the chapter group rather than the response, so every chapter in
        // one group shares the group's grade.
        return new Chapter(id, name, chapterGroup, finishRatio, chapterGroup.Grade);
    }
}

public class ChapterIdentity : ContentIdentity
{
    private ChapterIdentity(long id) : base(id) {}

    public static ChapterIdentity Create(long id)
    {
        return new ChapterIdentity(id);
    }
}

public class FinishRatio : ValueObject
{
    private const float MinRatio = 0;
    private const float MaxRatio = 1;
    private const float FloatDiffTolerance = 0.0001f;
    
    public float Value { get; }
    
    /// <summary>
    /// The tolerance absorbs float rounding: 0.99995 counts as finished, but 0.9998 does not.
    /// </summary>
    public bool IsFinished => System.Math.Abs(Value - MaxRatio) < FloatDiffTolerance;
    public bool IsNotFinished => ! IsFinished;

    private FinishRatio(float value)
    {
        Value = value;
    }

    public static FinishRatio Create(float ratio)
    {
        // Both bounds are inclusive, so 0 and 1 pass and 1.0001 fails the requirement.
        Contracts.Require(ratio >= MinRatio && ratio <= MaxRatio, $"Ratio {ratio} should be between {MinRatio} and {MaxRatio}");
        return new FinishRatio(ratio);
    }
    
    public static implicit operator float(FinishRatio finishRatio) => finishRatio.Value;
    
    /// <summary>
    /// The explicit cast goes through Create, so casting an out-of-range float runs the same range
    /// check.
    /// </summary>
    public static explicit operator FinishRatio(float ratio) => Create(ratio);
    
    protected override IEnumerable<object> GetEqualityComponents()
    {
        yield return Value;
    }
}
}
