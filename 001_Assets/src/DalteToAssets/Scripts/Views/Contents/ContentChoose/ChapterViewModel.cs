/*
 * Represents one selectable chapter. It counts as selected when the shared ContentChoose lists its
 * id among the doing chapters, and the toggle adds or removes it, logging an analytics event and
 * saving ContentChoose each time. A chapter can be added only while it is unselected and
 * unfinished, while removal needs only that it is selected.
 */
using Modules.Core.Infrastructure;

using UnityEngine;
using Models.Contents.Content.Chapter;
using I2.Loc;
using Models.Contents.ContentLevel.ChapterGroup;


namespace ViewModels.Contents.ContentChoose
{
  public class ChapterViewModel : ContentViewModel
  {
    const string IconPathLocation = "Images/ContentChooseNew";
    /// <summary>
    /// Id is cast to long and then to int, and this int is wrapped by ChapterIdentity.Create for
    /// every selection query and change.
    /// </summary>
    public int ChapterId => (int) (long) Chapter.Id;
    public override bool IsSelected => ContentChoose.IsDoingChapter(ChapterIdentity.Create(ChapterId));
    public bool IsFinished => Chapter.FinishRatio.IsFinished;
    public bool IsNotFinished => !IsFinished;
    public string FinishedIconPath
    {
      // Only EN, TW and CN are mapped; any other language code makes the switch expression throw
      // SwitchExpressionException.
      get => LocalizationManager.CurrentLanguageCode switch 
              { LanguageCode.EN => $"{IconPathLocation}/icon_finished_en", 
                LanguageCode.TW => $"{IconPathLocation}/icon_finished_tw", 
                LanguageCode.CN => $"{IconPathLocation}/icon_finished_tw", };
    }

    bool CanAddChapter => !IsSelected && Chapter.FinishRatio.IsNotFinished;
    bool CanRemoveChapter => IsSelected;


    Chapter Chapter => (Chapter) Content;


    public Command ToggleChapterCommand { get; }
    Command AddChapterCommand { get; }
    Command RemoveChapterCommand { get; }


    ChapterViewModel(
      ChapterGroupContentLevel chapterGroupContentLevel, Chapter chapter, int index)
      : base(chapterGroupContentLevel, chapter, index)
    {
      ToggleChapterCommand = new Command(ToggleChapter);
      AddChapterCommand = new Command(() => CanAddChapter, AddChapter);
      RemoveChapterCommand = new Command(() => CanRemoveChapter, RemoveChapter);
    }


    void ToggleChapter()
    {
      // Example: a finished, unselected chapter routes to the add command, whose predicate
      // CanAddChapter is false.
      if (IsSelected)
        RemoveChapterCommand.CheckExecute();
      else
        AddChapterCommand.CheckExecute();
    }
    void AddChapter()
    {
      LogAnalyticsEvent(Valderix.AnalyticsEvents.ChooseContentEvents.SelectChapter());
      ContentChoose.AddChapterToDoingChapters(ChapterIdentity.Create(ChapterId));
      ContentChooseRepository.SaveContentChoose(ContentChoose);
    }
    void RemoveChapter()
    {
      LogAnalyticsEvent(Valderix.AnalyticsEvents.ChooseContentEvents.DeSelectChapter());
      ContentChoose.RemoveChapterFromDoingChapters(ChapterIdentity.Create(ChapterId));
      ContentChooseRepository.SaveContentChoose(ContentChoose);
    }


    public static ChapterViewModel Create(
      ChapterGroupContentLevel chapterGroupContentLevel, Chapter chapter, int index) =>
      new ChapterViewModel(chapterGroupContentLevel, chapter, index);
  }
}
