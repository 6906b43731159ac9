/*
 * Lists the contents of one content level and handles the user's choice of a content.
 * CheckSelectContentAtIndexCommand is the entry point. If the content has an improper grade and
 * the tip preference is still on, a confirm modal with a do-not-show-again check comes first, and
 * selection happens only after confirming. Otherwise selection runs at once, logging an analytics
 * event and awaiting the controller inside LoadingAction. ContentViewModel wraps a single content
 * with its index, its selected flag and an informational improper-grade tip.
 */
using System.Collections.Generic;
using System.Linq;
using Modules.Core.Domain.Entities;
using Modules.Core.Infrastructure;
using Models.Contents.ContentLevel;
using Models.Contents.Content;
using ViewModels.Contents.Base;
using ViewModels.Contents.ContentChoose.Modal;
using static Models.Contents.ContentLevel.ContentLevelExtensions;
using I2.Loc;

namespace ViewModels.Contents.ContentChoose
{
    public class ContentsViewModel : ContentChooseBaseViewModel
    {
        /// <summary>
        /// Each item's index is its position within AvailableContents; for example, the third
        /// available content gets index 2.
        /// </summary>
        public virtual IReadOnlyList<ContentViewModel> Contents =>
            ContentLevel.AvailableContents
                .Select((content, index) => ContentViewModel.Create(ContentLevel, content, index))
                .ToArray();

        /// <summary>
        /// Selectability is checked first, so AsSelectable is reached only when the level's
        /// contents can be selected.
        /// </summary>
        public bool HasSelectedContent => ContentLevel.IsContentsSelectable() && ContentLevel.AsSelectable().IsContentSelected;
        public int SelectedContentIndex => ContentLevel.AsSelectable().SelectedContentIndex;

        private bool CanSelectContentAtIndex(int index) =>
            ContentChoose.CanSelectContentAtIndex(index);

        private bool IsContentAtIndexImproperGrade(int index) =>
            ContentChoose.IsContentAtIndexImproperGrade(index);

        private bool IsNeedShowImproperGradeTip =>
            ContentChoose.Preferences.IsShowImproperGradeTip;

        /// <summary>
        /// Both conditions are needed, so an improper-grade content skips the tip once the user has
        /// turned it off.
        /// </summary>
        private bool IsNeedShowImproperGradeTipForContentAtIndex(int index) =>
            IsContentAtIndexImproperGrade(index) && IsNeedShowImproperGradeTip;

        public Command<int> CheckSelectContentAtIndexCommand { get; }
        private Command<int> SelectContentAtIndexCommand { get; }
        private Command<int> ShowImproperGradeTipBeforeSelectContentAtIndexCommand { get; }
        private Command SetDoNotShowImproperGradeTipCommand { get; }
        protected ContentLevel ContentLevel { get; }

        /// <summary>
        /// The tip text and the continue question are joined once per instance when this field is
        /// initialised.
        /// </summary>
        private readonly string _improperGradeTip
            = string.Concat(
                ScriptLocalization.Get("ContentChoose/ImproperGrade/Tip"),
                ScriptLocalization.Get("ContentChoose/ImproperGrade/TipCheckContinue")
            );

        protected ContentsViewModel(ContentLevel contentLevel)
        {
            ContentLevel = contentLevel;

            CheckSelectContentAtIndexCommand = new Command<int>(
                CanSelectContentAtIndex,
                CheckSelectContentAtIndex
            );
            // Uses the same guard as the public check command, so selectability is checked again
            // when the modal's callback runs it later.
            SelectContentAtIndexCommand = new Command<int>(
                CanSelectContentAtIndex,
                SelectContentAtIndex
            );
            ShowImproperGradeTipBeforeSelectContentAtIndexCommand = new Command<int>(
                IsNeedShowImproperGradeTipForContentAtIndex,
                ShowImproperGradeTipBeforeSelectContentAtIndex
            );
            SetDoNotShowImproperGradeTipCommand = new Command(
                () => IsNeedShowImproperGradeTip, 
                SetDoNotShowImproperGradeTip
            );
        }

        private void CheckSelectContentAtIndex(int index)
        {
            if (IsNeedShowImproperGradeTipForContentAtIndex(index))
            {
                ShowImproperGradeTipBeforeSelectContentAtIndexCommand.CheckExecute(index);
                return;
            }
            SelectContentAtIndexCommand.CheckExecute(index);
        }

        private void ShowImproperGradeTipBeforeSelectContentAtIndex(int index)
        {
            // The modal uses understood-check mode and sets only the confirm follow-up, so
            // declining closes it without selecting anything.
            Modals.Confirm.ShowCommand.CheckExecute(new ContentChooseModalConfirmViewModel.ModalConfirmContent()
            {
                IsCheckUnderstood = true,

                Message = _improperGradeTip,
                ConfirmButtonText = ScriptLocalization.Get("Global/Confirm"),
                DeclineButtonText = ScriptLocalization.Get("Global/Cancel"),

                AfterConfirmCheckUnderstoodCommand = new Command<bool>(isDoNotShowAgain =>
                {
                    if (isDoNotShowAgain)
                    {
                        // The opt-out is stored before selecting; its guard is the current
                        // preference, so it applies only while the tip is still enabled.
                        SetDoNotShowImproperGradeTipCommand.CheckExecute();
                    }
                    SelectContentAtIndexCommand.CheckExecute(index);
                })
            });
        }
        
        private void SetDoNotShowImproperGradeTip()
        {
            ContentChoose.SetPreferenceDoNotShowImproperGradeTip();
            ContentChooseRepository.SaveContentChoose(ContentChoose);
        }

        private async void SelectContentAtIndex(int index)
        {
            await LoadingAction(async () =>
            {
                // The event carries the level name and is logged before the controller selects the
                // content.
                LogAnalyticsEvent(Valderix.AnalyticsEvents.ChooseContentEvents.SelectContent(ContentLevel.Name));
                await ContentChooseController.SelectContentAtIndex(index);
            }, false);
        }

        public static ContentsViewModel Create(ContentLevel contentLevel)
            => new ContentsViewModel(contentLevel);
    }

    public class ContentViewModel : ContentChooseBaseViewModel
    {
        public int ContentIndex { get; }
        public string ContentName => Content.Name;
        /// <summary>
        /// Both sides are cast to Entity, so the == used is the one for Entity; the result is false
        /// when the level's contents are not selectable.
        /// </summary>
        public virtual bool IsSelected => ContentLevel.IsContentsSelectable() && (Entity)ContentLevel.AsSelectable().SelectedContent == (Entity)Content;
        /// <summary>
        /// The &amp;&amp; short-circuits, so the cast to IContentGradable is reached only for
        /// gradable content.
        /// </summary>
        public bool IsImproperGrade => Content.IsGradable && !((IContentGradable)Content).IsProperGrade;

        private bool CanShowImproperGradeTip => IsImproperGrade;

        public Command ShowImproperGradeTipCommand { get; }

        protected ContentLevel ContentLevel { get; }

        protected Content Content { get; }

        protected ContentViewModel(
            ContentLevel contentLevel,
            Content content,
            int index
        )
        {
            ContentLevel = contentLevel;
            Content = content;
            ContentIndex = index;
            ShowImproperGradeTipCommand = new Command(() => CanShowImproperGradeTip,
                ShowImproperGradeTip);
        }

        private void ShowImproperGradeTip()
        {
            // Shows the tip text without the continue question and with no follow-up, so OK only
            // closes it.
            Modals.Tip.ShowCommand.CheckExecute(new ContentChooseModalTipViewModel.ModalTipContent()
            {
                Message = ScriptLocalization.Get("ContentChoose/ImproperGrade/Tip"),
                OkButtonText = ScriptLocalization.Get("Global/OK")
            });
        }

        public static ContentViewModel Create(ContentLevel contentLevel, Content content, int index)
            => new ContentViewModel(contentLevel, content, index);
    }
}
