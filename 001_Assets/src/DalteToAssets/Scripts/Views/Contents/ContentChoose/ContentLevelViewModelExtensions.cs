/*
 * Picks the contents view model for a level: chapter-group levels get a ChapterGroupsViewModel,
 * and any other level gets the generic ContentsViewModel.
 */
using Models.Contents.ContentLevel;

using Models.Contents.ContentLevel.ChapterGroup;


namespace ViewModels.Contents.ContentChoose
{
  public static class ContentLevelViewModelExtensions
  {
    public static ContentsViewModel ToContentsViewModel(this ContentLevel contentLevel) =>
      contentLevel switch
      {
        ChapterGroupContentLevel cgcl => ChapterGroupsViewModel.Create(cgcl),
        _ => ContentsViewModel.Create(contentLevel),
      };
  }
}
