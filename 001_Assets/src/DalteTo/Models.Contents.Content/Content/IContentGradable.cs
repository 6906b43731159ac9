/*
 * Declares content exposing whether it matches the proper grade.
 */
namespace Models.Contents.Content
{
    public interface IContentGradable
    {
        bool IsProperGrade { get; }
    }
}
