/*
 * Feeds the content-level navigation bar, all read from the shared ContentChoose: the level count,
 * localized names, which level is selected, which levels are navigatable, and where to show
 * previous and next arrows. A tap goes through CheckSelectContentLevelAtIndex, which selects and
 * saves only levels that are allowed. The view is refreshed on contents-loaded and level-selected
 * events.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Modules.Core.Infrastructure;
using I2.Loc;
using ViewModels.Contents.Base;
using Models.Contents.ContentLevel;


namespace ViewModels.Contents.ContentChoose
{
  public class ContentLevelNavigationViewModel : ContentChooseBaseViewModel
  {
    public int ContentLevelCount => ContentLevels.Count;
    public int SelectedContentLevelIndex => ContentChoose.SelectedContentLevelIndex;
    /// <summary>
    /// The index of the last navigatable level, or -1 when none is; for [true, true, false] it is
    /// 1.
    /// </summary>
    public int MaxInteractableContentLevelIndex =>
      System.Array.LastIndexOf(IsContentLevelsInteractable.ToArray(), true);
    /// <summary>
    /// Each name key is looked up under ContentChoose/ContentLevel/, so a level named X reads the
    /// term ContentChoose/ContentLevel/X.
    /// </summary>
    public IReadOnlyList<string> ContentLevelNames =>
      ContentLevelNameKeys
        .Select(nameKey => ScriptLocalization.Get($"ContentChoose/ContentLevel/{nameKey}"))
        .ToArray();

    public IReadOnlyList<bool> IsContentLevelsSelected => ContentChoose.IsContentLevelsSelected;
    public IReadOnlyList<bool> IsContentLevelsInteractable => ContentChoose.IsContentLevelsNavigatable;
    /// <summary>
    /// Example with three levels and the first selected: prev gives [false, false, false] and next
    /// gives [true, false, false].
    /// </summary>
    public IReadOnlyList<bool> IsContentLevelsShowPrev =>
      IsContentLevelsSelected
        .Select((isSelected, index) => isSelected && !(index == 0))
        .ToArray();
    public IReadOnlyList<bool> IsContentLevelsShowNext =>
      IsContentLevelsSelected
        .Select((isSelected, index) => isSelected && !(index == ContentLevelCount - 1))
        .ToArray();


    IReadOnlyList<string> ContentLevelNameKeys =>
      ContentLevels.Select(contentLevel => contentLevel.Name).ToArray();
    IReadOnlyList<ContentLevel> ContentLevels => ContentChoose.ContentLevels;


    bool CanSelectContentLevelAtIndex(int index) =>
      ContentChoose.CanSelectContentLevelAtIndex(index);


    public Command<int> CheckSelectContentLevelAtIndexCommand { get; }
    Command<int> SelectContentLevelAtIndexCommand { get; }


    public ContentLevelNavigationViewModel()
    {
      CheckSelectContentLevelAtIndexCommand =
        new Command<int>(CheckSelectContentLevelAtIndex);
      SelectContentLevelAtIndexCommand =
        new Command<int>(CanSelectContentLevelAtIndex, SelectContentLevelAtIndex);
    }


    void CheckSelectContentLevelAtIndex(int index)
    {
      // A refused index still raises an update, so the view can redraw from the unchanged
      // selection.
      if (CanSelectContentLevelAtIndex(index))
        SelectContentLevelAtIndexCommand.CheckExecute(index);
      else
        NotifyViewModelUpdated();
    }
    void SelectContentLevelAtIndex(int index)
    {
      ContentChoose.SelectContentLevelAtIndex(index);
      ContentChooseRepository.SaveContentChoose(ContentChoose);
    }


    [ContentsLoadedHandler]
    void HandleContentsLoaded(ContentsLoaded contentsLoaded)
    {
      NotifyViewModelUpdated();
    }
    [ContentLevelSelectedHandler]
    void HandleContentLevelSelected(ContentLevelSelected contentLevelSelected)
    {
      NotifyViewModelUpdated();
    }
  }
}
