/*
 * Drives the chapter-group level of the content-choose screen: it lists the level's available
 * groups, offers select-all and deselect-all over the current chapters, and exposes the chapter
 * search box. Each state query forwards either to the shared ContentChoose model or to the level's
 * chapter searcher. Each command action first changes ContentChoose and then saves it through
 * ContentChooseRepository. Most commands pair an action with a Can predicate; for example,
 * activating search is tied to the searcher's CanActivate.
 */
using System.Collections.Generic;
using System.Linq;

using Modules.Core.Infrastructure;
using Models.Contents.Content.ChapterGroup;
using Models.Contents.ContentLevel.ChapterGroup;


namespace ViewModels.Contents.ContentChoose
{
  public class ChapterGroupsViewModel : ContentsViewModel
  {
    public bool IsAllChaptersSelected { get => ContentChoose.IsDoingAllCurrentChapters; }
    bool IsAllChaptersFinished { get => ContentChoose.IsAllCurrentChaptersFinished; }
    /// <summary>
    /// When every current chapter is finished, both the select and deselect predicates are false,
    /// so the toggle can change nothing.
    /// </summary>
    bool CanSelectAllChapters { get => !IsAllChaptersSelected && !IsAllChaptersFinished; }
    bool CanDeSelectAllChapters { get => IsAllChaptersSelected && !IsAllChaptersFinished; }

    public Command ToggleSelectAllChaptersCommand { get; }
    Command SelectAllChaptersCommand { get; }
    Command DeSelectAllChaptersCommand { get; }

    public bool IsSearchBoxActivated => ChapterGroupContentLevel.ChapterSearcher.IsActivated;
    public bool IsSearchBoxSearching => ChapterGroupContentLevel.ChapterSearcher.IsSearching;
    public string SearchKeyword => ChapterGroupContentLevel.ChapterSearcher.Keyword;
    bool CanActivateSearchBox => ChapterGroupContentLevel.ChapterSearcher.CanActivate;
    bool CanDeActivateSearchBox => ChapterGroupContentLevel.ChapterSearcher.CanDeActivate;
    bool CanSearchChapter(string keyword) => ChapterGroupContentLevel.ChapterSearcher.CanSearch(keyword);
    bool CanCancelSearchChapter => ChapterGroupContentLevel.ChapterSearcher.CanCancelSearch;
    public Command ActivateSearchBoxCommand { get; }
    public Command DeActivateSearchBoxCommand { get; }
    public Command<string> SearchChapterCommand { get; }
    public Command CancelSearchChapterCommand { get; }


    /// <summary>
    /// A new array is made on each read, and groups are cast from AvailableContents, so an entry
    /// that is not a ChapterGroup would throw InvalidCastException.
    /// </summary>
    public override IReadOnlyList<ContentViewModel> Contents =>
      ChapterGroupContentLevel.AvailableContents
        .Select((content, index) => ChapterGroupViewModel.Create(ChapterGroupContentLevel, (ChapterGroup)content, index))
        .ToArray();


    ChapterGroupContentLevel ChapterGroupContentLevel =>
      (ChapterGroupContentLevel) ContentLevel;


    ChapterGroupsViewModel(ChapterGroupContentLevel chapterGroupContentLevel)
      : base(chapterGroupContentLevel)
    {
      // The toggle has no predicate of its own; it only picks which predicate-paired command to
      // route through.
      ToggleSelectAllChaptersCommand =
        new Command(ToggleSelectAllChapters);
      ActivateSearchBoxCommand =
        new Command(() => CanActivateSearchBox, ActivateSearchBox);
      DeActivateSearchBoxCommand =
        new Command(() => CanDeActivateSearchBox, DeActivateSearchBox);
      SearchChapterCommand =
        new Command<string>(CanSearchChapter, SearchChapter);
      CancelSearchChapterCommand =
        new Command(() => CanCancelSearchChapter, CancelSearchChapter);
      SelectAllChaptersCommand =
        new Command(() => CanSelectAllChapters, SelectAllChapters);
      DeSelectAllChaptersCommand =
        new Command(() => CanDeSelectAllChapters, DeSelectAllChapters);
    }


    void ToggleSelectAllChapters()
    {
      // Example: with IsAllChaptersSelected true and not all chapters finished, the deselect
      // command is used, and its predicate CanDeSelectAllChapters is true.
      if (IsAllChaptersSelected)
        DeSelectAllChaptersCommand.CheckExecute();
      else
        SelectAllChaptersCommand.CheckExecute();
    }
    void ActivateSearchBox()
    {
      ContentChoose.ActivateSearchForChapters();
      // Saving right after each change keeps the stored ContentChoose in step with the searcher
      // state it now holds.
      ContentChooseRepository.SaveContentChoose(ContentChoose);
    }
    void DeActivateSearchBox()
    {
      ContentChoose.DeActivateSearchForChapters();
      ContentChooseRepository.SaveContentChoose(ContentChoose);
    }
    void SearchChapter(string keyword)
    {
      ContentChoose.SearchForChapters(keyword);
      ContentChooseRepository.SaveContentChoose(ContentChoose);
    }
    void CancelSearchChapter()
    {
      ContentChoose.CancelSearchForChapters();
      ContentChooseRepository.SaveContentChoose(ContentChoose);
    }
    void SelectAllChapters()
    {
      // The analytics event is logged before the chapters are added and the choice is saved.
      LogAnalyticsEvent(Valderix.AnalyticsEvents.ChooseContentEvents.ClickSelectAll());
      ContentChoose.AddCurrentChaptersToDoingChapters();
      ContentChooseRepository.SaveContentChoose(ContentChoose);
    }
    void DeSelectAllChapters()
    {
      LogAnalyticsEvent(Valderix.AnalyticsEvents.ChooseContentEvents.ClickDeSelectAll());
      ContentChoose.RemoveCurrentChaptersFromDoingChapters();
      ContentChooseRepository.SaveContentChoose(ContentChoose);
    }


    /// <summary>
    /// The constructor is private, so this factory is the way to build one, as ToContentsViewModel
    /// does.
    /// </summary>
    public static ChapterGroupsViewModel Create(
      ChapterGroupContentLevel chapterGroupContentLevel) =>
      new ChapterGroupsViewModel(chapterGroupContentLevel);
  }
}
