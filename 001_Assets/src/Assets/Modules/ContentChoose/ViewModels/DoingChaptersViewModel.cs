/*
 * Manages the list of chapters the user plans to do. It controls whether the drag menu shows,
 * whether the list is being viewed, and how changes are confirmed. Viewing toggles and removals
 * change the shared ContentChoose model and save it right away. Confirming sends the changes
 * through the controller. When a mission is running, confirming first shows a modal whose
 * follow-up is the confirm command itself, and that command pauses the mission before updating.
 * Model events refresh the view and may raise ViewingChanged or DoingChaptersAddedCountIncreased.
 */
using System.Collections.Generic;
using System.Linq;
using Models.Contents.ContentLevel;
using Modules.Core.Infrastructure;
using ViewModels.Contents.Base;
using ViewModels.Contents.ContentChoose.Modal;
using Valderix;
using I2.Loc;
using Models.Contents.DoingChapters;
using UniRx.Async;

namespace ViewModels.Contents.ContentChoose
{
    public class DoingChaptersViewModel : ContentChooseBaseViewModel
    {
        public delegate void ViewingChangedHandler();
        public event ViewingChangedHandler ViewingChanged;

        public delegate void DoingChaptersAddedCountIncreasedHandler();
        public event DoingChaptersAddedCountIncreasedHandler DoingChaptersAddedCountIncreased;

        public bool IsShowDoingChaptersDragMenu => ContentChoose.HasDoingChaptersOrChanges;
        public bool IsViewingDoingChapters => ContentChoose.IsViewingDoingChapters;
        public bool IsConfirmButtonInteractable => ContentChoose.HasDoingChapterChanges;

        public string DoingChaptersCount => ContentChoose.DoingChaptersCount.ToString();
        public IReadOnlyList<DoingChapterViewModel> DoingChapters
            => ContentChoose.SelectedDoingChapters.Select(DoingChapterViewModel.Create)
                .ToArray();

        private MissionCenter MissionManager => Singleton<MissionCenter>.Instance;

        private bool IsNeedQuitMissionCheck =>
            MissionManager.HasOnGoingMission();

        private bool CanViewDoingChapters => ContentChoose.CanViewDoingChapters;

        private bool CanHideDoingChapters => ContentChoose.CanHideDoingChapters;

        /// <summary>
        /// Requires both that nothing is loading and that there are unconfirmed chapter changes.
        /// </summary>
        private bool CanClickConfirm => State.IsNotLoading && ContentChoose.HasDoingChapterChanges;

        public Command<bool> CheckToggleViewingDoingChaptersCommand { get; }
        public Command ToggleViewingDoingChaptersCommand { get; }

        public Command ViewDoingChaptersCommand { get; }
        public Command HideDoingChaptersCommand { get; }

        public Command CheckConfirmSelectedDoingChaptersCommand { get; }
        private Command ConfirmSelectedDoingChaptersCommand { get; }

        public DoingChaptersViewModel()
        {
            // Entry point for toggling: a false argument only refreshes the view, without
            // toggling.
            CheckToggleViewingDoingChaptersCommand = new Command<bool>(CheckToggleViewingDoingChapters);
            ToggleViewingDoingChaptersCommand = new Command(ToggleViewingDoingChapters);

            CheckConfirmSelectedDoingChaptersCommand = new Command(CheckConfirmSelectedDoingChapters);

            ViewDoingChaptersCommand = new Command(() => CanViewDoingChapters, ViewDoingChapters);
            HideDoingChaptersCommand = new Command(() => CanHideDoingChapters, HideDoingChapters);
            ConfirmSelectedDoingChaptersCommand = new Command(() => CanClickConfirm, ConfirmSelectedDoingChapters);
        }

        private void CheckToggleViewingDoingChapters(bool isNeedToggle)
        {
            if (isNeedToggle)
            {
                ToggleViewingDoingChaptersCommand.CheckExecute();
                return;
            }
            NotifyViewModelUpdated();
        }

        private void ToggleViewingDoingChapters()
        {
            // Chooses hide or view from the current viewing state, and each branch still passes
            // through its own guarded command.
            if (IsViewingDoingChapters)
            {
                HideDoingChaptersCommand.CheckExecute();
                return;
            }
            ViewDoingChaptersCommand.CheckExecute();
        }

        private async UniTask CheckConfirmSelectedDoingChapters()
        {
            // With a mission running the user is asked first; declining leaves the mission and the
            // pending chapter changes as they are.
            if (IsNeedQuitMissionCheck)
            {
                // The modal's confirm follow-up is ConfirmSelectedDoingChaptersCommand, so
                // confirming goes through the same guarded command as the no-mission path.
                await Modals.Confirm.ShowCommand
                    .CheckExecuteAsync(new ContentChooseModalConfirmViewModel.ModalConfirmContent()
                    {
                        Message = ScriptLocalization.Get("Mission/Confirm/PauseMissionToChooseContent"),
                        ConfirmButtonText = ScriptLocalization.Get("Global/Confirm"),
                        DeclineButtonText = ScriptLocalization.Get("Global/Cancel"),
                        AfterConfirmCommand = ConfirmSelectedDoingChaptersCommand
                    });
                return;
            }
            await ConfirmSelectedDoingChaptersCommand.CheckExecuteAsync();
        }

        private void ViewDoingChapters()
        {
            // View and hide save the model right after changing it, so the viewing state is stored
            // immediately.
            ContentChoose.ViewDoingChapters();
            ContentChooseRepository.SaveContentChoose(ContentChoose);
        }

        private void HideDoingChapters()
        {
            ContentChoose.HideDoingChapters();
            ContentChooseRepository.SaveContentChoose(ContentChoose);
        }

        private async UniTask ConfirmSelectedDoingChapters()
        {
            await LoadingAction(async () =>
            {
                LogAnalyticsEvent(Valderix.AnalyticsEvents.ChooseContentEvents.ClickConfirm(), AnalyticsLoggerConfig.All);

                // Checked again inside the loading action, so a mission is paused only if one is
                // still running when the confirm executes.
                if (MissionManager.HasOnGoingMission())
                {
                    // Pausing is awaited, so UpdateDoingChapters starts only after the mission is
                    // paused.
                    await MissionManager.PauseCurrentMission();
                }
                await ContentChooseController.UpdateDoingChapters();
            }, false);

            // Runs after LoadingAction returns, so the refresh happens once the update has
            // finished.
            NotifyViewModelUpdated();
        }

        private void NotifyViewingChanged() => ViewingChanged?.Invoke();

        private void NotifyDoingChaptersAddedCountIncreased() => DoingChaptersAddedCountIncreased?.Invoke();

        [ContentsLoadedHandler]
        private void HandleContentsLoaded(ContentsLoaded contentsLoaded)
        {
            NotifyViewModelUpdated();
        }

        [DoingChaptersChangedHandler]
        private void HandleDoingChaptersChanged(DoingChaptersChanged doingChaptersChanged)
        {
            NotifyViewModelUpdated();
            // The added-count event is raised only when the change reports an increase; other
            // changes only refresh.
            if (doingChaptersChanged.IsAddedDoingChaptersIncreased)
            {
                NotifyDoingChaptersAddedCountIncreased();
            }
        }

        [DoingChaptersViewingChangedHandler]
        private void HandleDoingChaptersViewingChanged(DoingChaptersViewingChanged doingChaptersViewingChanged)
        {
            NotifyViewModelUpdated();
            NotifyViewingChanged();
        }
    }

    /// <summary>
    /// Wraps one doing chapter for the list; removal is by chapter Id and is allowed only while
    /// ContentChoose still counts that Id as a doing chapter.
    /// </summary>
    public class DoingChapterViewModel : ContentChooseBaseViewModel
    {
        public string DoingChapterName => DoingChapter.Name;
        public bool IsImproperGrade => !DoingChapter.IsProperGrade;
        private bool IsSelected => ContentChoose.IsDoingChapter(DoingChapter.Id);

        private bool CanRemoveChapter => IsSelected;
        private bool CanShowImproperGradeTip => IsImproperGrade;

        public Command RemoveDoingChapterCommand { get; }
        public Command ShowImproperGradeTipCommand { get; }
        private Models.Contents.DoingChapters.DoingChapter DoingChapter { get; }

        private DoingChapterViewModel(Models.Contents.DoingChapters.DoingChapter doingChapter)
        {
            DoingChapter = doingChapter;
            RemoveDoingChapterCommand = new Command(() => CanRemoveChapter, RemoveDoingChapter);
            ShowImproperGradeTipCommand = new Command(() => CanShowImproperGradeTip, ShowImproperGradeTip);
        }

        private void RemoveDoingChapter()
        {
            // Removes and saves at once; unlike confirming, no controller call is made here.
            ContentChoose.RemoveChapterFromDoingChapters(DoingChapter.Id);
            ContentChooseRepository.SaveContentChoose(ContentChoose);
        }

        private void ShowImproperGradeTip()
        {
            // The same informational tip as for contents: a message and an OK label, with no
            // follow-up.
            Modals.Tip.ShowCommand.CheckExecute(new ContentChooseModalTipViewModel.ModalTipContent()
            {
                Message = ScriptLocalization.Get("ContentChoose/ImproperGrade/Tip"),
                OkButtonText = ScriptLocalization.Get("Global/OK")
            });
        }

        /// <summary>
        /// The constructor is private, so instances come only from this factory, which
        /// DoingChaptersViewModel uses as a method group.
        /// </summary>
        public static DoingChapterViewModel Create(Models.Contents.DoingChapters.DoingChapter doingChapter)
            => new DoingChapterViewModel(doingChapter);
    }
}
