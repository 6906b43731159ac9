/*
 * Top-level view model of the content-choose screen. It owns the navigation, scroll, loading and
 * doing-chapters child view models, exposes the shared modals, and handles loading contents and
 * leaving the screen. Views listen to ContentsInitialized and OnGoBack. Leaving goes through
 * CheckGoBack, which asks about saving when ContentChoose holds unsaved doing-chapter changes.
 */
using Modules.Core.Infrastructure;
using UnityEngine;
using I2.Loc;
using ViewModels.Contents.Base;
using ViewModels.Contents.ContentChoose.Modal;
using System;
using UniRx.Async;


namespace ViewModels.Contents.ContentChoose
{
  public class ContentChooseViewModel : ContentChooseBaseViewModel
  {
    const string TitlePathLocation = "Images/ContentChooseNew";

    public delegate void ContentsInitializedHandler();
    public event ContentsInitializedHandler ContentsInitialized;
    public delegate void GoBackHandler();
    public event GoBackHandler OnGoBack;


    /// <summary>
    /// Only EN, TW and CN are mapped; any other language code makes the switch expression throw.
    /// </summary>
    public string TitlePath { get =>
          LocalizationManager.CurrentLanguageCode switch 
          { LanguageCode.EN => $"{TitlePathLocation}/title_exercises_en", 
            LanguageCode.TW => $"{TitlePathLocation}/title_exercises_tw",
            LanguageCode.CN => $"{TitlePathLocation}/title_exercises_cn", }; }
    /// <summary>
    /// Each child is created once with this object and exposed as the base ViewModel type, so views
    /// can bind to it without knowing its concrete type.
    /// </summary>
    public ViewModel ContentLevelNavigationViewModel => _contentLevelNavigationViewModel;
    public ViewModel ContentsScrollNavigationViewModel => _contentsScrollNavigationViewModel;
    public ViewModel ContentChooseLoadingViewModel => _contentChooseLoadingViewModel;
    public ViewModel ContentChooseModalConfirmViewModel => Modals.Confirm;
    public ViewModel ContentChooseModalTipViewModel => Modals.Tip;
    public ViewModel DoingChaptersViewModel => _doingChaptersViewModel;


    public Command LoadContentsCommand { get; }
    public Command CheckGoBackCommand { get; }
    Command SaveDoingChaptersCommand { get;  }
    Command GoBackCommand { get; }


    /// <summary>
    /// Guards the load command so that a new load cannot start while State reports loading.
    /// </summary>
    bool CanLoadContents => State.IsNotLoading;
    bool IsNeedSaveDoingChapterChanges => ContentChoose.HasDoingChapterChanges;


    readonly ContentLevelNavigationViewModel _contentLevelNavigationViewModel =
      new ContentLevelNavigationViewModel();
    readonly ContentsScrollNavigationViewModel _contentsScrollNavigationViewModel =
      new ContentsScrollNavigationViewModel();
    readonly ContentChooseLoadingViewModel _contentChooseLoadingViewModel =
      new ContentChooseLoadingViewModel();
    readonly DoingChaptersViewModel _doingChaptersViewModel =
      new DoingChaptersViewModel();


    public ContentChooseViewModel()
    {
      // The initial state is set first, so State has a value before any command can be run.
      StateManager.UpdateState(ContentChooseViewModelState.InitialState);

      LoadContentsCommand = new Command(() => CanLoadContents, LoadContents);
      CheckGoBackCommand = new Command(CheckGoBack);
      SaveDoingChaptersCommand = new Command(SaveDoingChapters);
      GoBackCommand = new Command(GoBack);
    }


    // Contents Command
    async void LoadContents()
    {
      // Everything runs inside LoadingAction with background loading. Subscribers are notified
      // once the new ContentChoose is built, and the half-second delay follows inside the same
      // action.
      await LoadingAction(async () =>
        {
          await ContentChooseController.NewContentChoose();
          NotifyViewModelContentsLoaded();
          await UniTask.Delay(TimeSpan.FromSeconds(0.5));
        }, isBackgroundLoading: true);
    }
    void CheckGoBack()
    {
      if (IsNeedSaveDoingChapterChanges)
      {
        // Confirming saves the doing chapters and then leaves; declining leaves without saving.
        Modals.Confirm.ShowCommand.CheckExecute(new ContentChooseModalConfirmViewModel.ModalConfirmContent
        {
          Message = ScriptLocalization.Get("ContentChoose/LeaveSaveCheck"),
          ConfirmButtonText = ScriptLocalization.Get("ContentChoose/Save"),
          DeclineButtonText = ScriptLocalization.Get("ContentChoose/Exit"),
          AfterConfirmCommand = SaveDoingChaptersCommand,
          AfterDeclineCommand = GoBackCommand,
        });
      }
      else
        GoBackCommand.CheckExecute();
    }
    async void SaveDoingChapters()
    {
      // Waits one frame before confirming the doing chapters, then goes back only after that
      // confirmation has finished.
      await UniTask.DelayFrame(1);
      await _doingChaptersViewModel.CheckConfirmSelectedDoingChaptersCommand.CheckExecuteAsync();
      GoBackCommand.CheckExecuteAsync();
    }
    void GoBack()
    {
      NotifyViewModelGoBack();
    }


    // Notification
    void NotifyViewModelContentsLoaded() { ContentsInitialized?.Invoke(); }
    void NotifyViewModelGoBack() { OnGoBack?.Invoke(); }
  }
}
