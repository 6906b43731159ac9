/*
 * Drives navigation between content levels. It exposes the selected index, button visibility and
 * one ContentsViewModel per level. Each select command changes the shared ContentChoose model and
 * saves it through the repository. ContentLevelChanged is raised only from the
 * ContentLevelSelected handler. A tap on a level that cannot be selected only signals a view
 * update. Once contents finish loading, the view refreshes and the next-level command is run.
 */
using System.Collections.Generic;
using System.Linq;
using Models.Contents.ContentLevel;
using Models.Contents.ContentLevel.ChapterGroup;
using Models.Contents.DoingChapters;
using Modules.Core.Infrastructure;
using ViewModels.Contents.Base;
using static ViewModels.Contents.ContentChoose.ContentLevelViewModelExtensions;

namespace ViewModels.Contents.ContentChoose
{
    public class ContentsScrollNavigationViewModel : ContentChooseBaseViewModel
    {
        public delegate void ContentLevelChangedHandler();
        public event ContentLevelChangedHandler ContentLevelChanged;
        public int SelectedContentLevelIndex => ContentChoose.SelectedContentLevelIndex;

        /// <summary>
        /// Gives the last index whose navigatable flag is true: for flags [true, true, false] this
        /// is 1, and with no true flag LastIndexOf returns -1.
        /// </summary>
        public int MaxInteractableContentLevelIndex =>
            System.Array.LastIndexOf(
                IsContentLevelsInteractable
                    .ToArray(),
                true);

        public bool IsShowNextButton => ContentChoose.HasNextContentLevel;
        public bool IsShowPrevButton => ContentChoose.HasPrevContentLevel;
        public bool IsNextButtonInteractable => ContentChoose.CanSelectNextContentLevel;

        /// <summary>
        /// Built anew on each read, so two reads return different view-model instances.
        /// </summary>
        public IReadOnlyList<ContentsViewModel> ContentsViewModels =>
            ContentLevels.Select(contentLevel => contentLevel.ToContentsViewModel())
                .ToArray();

        private IReadOnlyList<bool> IsContentLevelsInteractable => ContentChoose.IsContentLevelsNavigatable;
        private IReadOnlyList<ContentLevel> ContentLevels => ContentChoose.ContentLevels;

        public ContentsScrollNavigationViewModel()
        {
            CheckSelectContentLevelAtIndexCommand
                = new Command<int>(CheckSelectContentLevelAtIndex);

            // Kept private because outside callers go through
            // CheckSelectContentLevelAtIndexCommand, which chooses between selecting and only
            // refreshing.
            SelectContentLevelAtIndexCommand =
                new Command<int>(
                    CanSelectContentLevelAtIndex,
                    SelectContentLevelAtIndex
                );

            SelectNextContentLevelCommand = new Command(
                () => CanSelectNextContentLevel, 
                SelectNextContentLevel
            );

            SelectPrevContentLevelCommand = new Command(
                () => CanSelectPrevContentLevel, 
                SelectPrevContentLevel
            );
        }

        private bool CanSelectContentLevelAtIndex(int index) =>
            ContentChoose.CanSelectContentLevelAtIndex(index);

        private bool CanSelectNextContentLevel =>
            ContentChoose.CanSelectNextContentLevel;

        private bool CanSelectPrevContentLevel =>
            ContentChoose.CanSelectPrevContentLevel;

        public Command<int> CheckSelectContentLevelAtIndexCommand { get; }
        public Command SelectNextContentLevelCommand { get; }
        public Command SelectPrevContentLevelCommand { get; }
        private Command<int> SelectContentLevelAtIndexCommand { get; }

        private void CheckSelectContentLevelAtIndex(int index)
        {
            if (CanSelectContentLevelAtIndex(index))
            {
                SelectContentLevelAtIndexCommand.CheckExecute(index);
                return;
            }
            // Reached when the index cannot be selected; the model is left unchanged and nothing
            // is saved, only a view update is signalled.
            NotifyViewModelUpdated();
        }

        private void SelectContentLevelAtIndex(int index)
        {
            ContentChoose.SelectContentLevelAtIndex(index);
            // Saves right after each selection change so the chosen level is stored; the next and
            // previous methods repeat the same select-then-save pair.
            ContentChooseRepository.SaveContentChoose(ContentChoose);
        }

        private void SelectNextContentLevel()
        {
            ContentChoose.SelectNextContentLevel();
            ContentChooseRepository.SaveContentChoose(ContentChoose);
        }

        private void SelectPrevContentLevel()
        {
            ContentChoose.SelectPrevContentLevel();
            ContentChooseRepository.SaveContentChoose(ContentChoose);
        }

        private void NotifyContentLevelChanged() =>
            ContentLevelChanged?.Invoke();

        [ContentsLoadedHandler]
        private async void HandleContentsLoaded(ContentsLoaded contentsLoaded)
        {
            // The view refreshes first so it sees the loaded levels, then the next-level command
            // runs under its guard CanSelectNextContentLevel.
            NotifyViewModelUpdated();
            await ExecuteCommand(SelectNextContentLevelCommand);
        }

        [ContentLevelSelectedHandler]
        private void HandleContentLevelSelected(ContentLevelSelected contentLevelSelected)
        {
            NotifyViewModelUpdated();
            // ContentLevelChanged is raised only here, after the view-model refresh.
            NotifyContentLevelChanged();
        }

        [DoingChaptersChangedHandler]
        private void HandleDoingChaptersChanged(DoingChaptersChanged doingChaptersChanged)
        {
            // Both chapter-change events only refresh the view and do not raise
            // ContentLevelChanged.
            NotifyViewModelUpdated();
        }

        [SearchChaptersChangedHandler]
        private void HandleSearchChaptersChanged(SearchChaptersChanged searchChaptersChanged)
        {
            NotifyViewModelUpdated();
        }
    }
}
