/*
 * Presents one chapter group in the content-choose list. It never reports itself as selected, and
 * it shows its name only when the group holds more than one chapter. It builds a chapter view
 * model for each chapter that the level's chapter searcher lets through, numbered by its position
 * in that filtered list.
 */
using System.Linq;

using Modules.Core.Infrastructure;
using Models.Contents.Content.ChapterGroup;
using Models.Contents.ContentLevel.ChapterGroup;
using System.Collections.Generic;


namespace ViewModels.Contents.ContentChoose
{
  public class ChapterGroupViewModel : ContentViewModel
  {
    public override bool IsSelected => false;
    public bool IsShowChapterGroupName => !ChapterGroup.IsSingleChapter;
    /// <summary>
    /// Rebuilt on every read, so chapter indexes follow the current search result rather than the
    /// full group.
    /// </summary>
    public IReadOnlyList<ChapterViewModel> Chapters =>
      ChapterGroup.SearchedChapters(ChapterGroupContentLevel.ChapterSearcher)
        .Select((chapter, index) => ChapterViewModel.Create(ChapterGroupContentLevel, chapter, index))
        .ToArray();


    ChapterGroupContentLevel ChapterGroupContentLevel =>
      (ChapterGroupContentLevel) ContentLevel;
    ChapterGroup ChapterGroup =>
      (ChapterGroup) Content;


    ChapterGroupViewModel(
      ChapterGroupContentLevel chapterGroupContentLevel, ChapterGroup chapterGroup, int index) 
      : base(chapterGroupContentLevel, chapterGroup, index) {}


    public static ChapterGroupViewModel Create(
      ChapterGroupContentLevel chapterGroupContentLevel, ChapterGroup chapterGroup, int index) =>
      new ChapterGroupViewModel(chapterGroupContentLevel, chapterGroup, index);
  }
}
