/*
 * Drives a bottom drag menu listing the chapters in progress, with a count label, view and hide
 * buttons, a confirm button and an icon that bounces when chapters are added. Clicks, drag
 * releases and confirm become view model commands. UpdateUI pushes the resulting state back: menu
 * position through BottomDragMenu.SetDragMenu, sprites and visibility, the count text and one item
 * view per doing chapter. ViewingChanged scrolls the list to the top, and
 * DoingChaptersAddedCountIncreased plays the bounce.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using ViewModels.Contents.ContentChoose;
using Views.Base;
using Views.Contents.Components;

namespace Views.Contents.ContentChoose
{
    public class DoingChaptersView : View
    {
        [SerializeField] private RectTransform rectDoingChapters;
        [SerializeField] private BottomDragMenu dragMenuDoingChapters;
        [SerializeField] private Button btnToggleViewing;
        [SerializeField] private Image imgToggleViewing;
        [SerializeField] private Button btnViewDoingChapters;
        [SerializeField] private Button btnHideDoingChapters;
        [SerializeField] private Text textDoingChaptersCount;
        [SerializeField] private RectTransform contentContainer;
        [SerializeField] private ScrollRect contentScrollRect;
        [SerializeField] private GameObject doingChapterItemTemplate;

        [SerializeField] private RectTransform rectDoingChaptersAdded;
        [SerializeField] private Image imgDoingChaptersAdded;

        /// <summary>
        /// Anchored Y the added icon rests at while hidden; the bounce rises from it to 0 and falls
        /// back to it.
        /// </summary>
        private const float AddedIconHiddenPosition = -28f;

        [SerializeField] private CommonButton_C btnConfirm;

        [SerializeField] private Sprite spriteShowDoingChapters;
        [SerializeField] private Sprite spriteHideDoingChapters;

        private readonly List<DoingChapterItemView> _doingChapterItemViews = new List<DoingChapterItemView> ();

        private Sequence _doingChaptersAddedSequence;

        private DoingChaptersViewModel DoingChaptersViewModel => (DoingChaptersViewModel) ViewModel;

        protected override void InitViewFromViewModel(Modules.Core.Infrastructure.ViewModel viewModel)
        {
            DoingChaptersViewModel.ViewingChanged += HandleViewingChanged;
            DoingChaptersViewModel.DoingChaptersAddedCountIncreased += HandleDoingChaptersAddedCountIncreased;

            btnToggleViewing.onClick.AddListener(HandleToggleViewingDoingChapters);
            btnViewDoingChapters.onClick.AddListener(HandleViewDoingChapters);
            btnHideDoingChapters.onClick.AddListener(HandleHideDoingChapters);

            btnConfirm.SetBgColor("#5ADB00", true);

            btnConfirm.AddClick(HandleConfirmClicked, true);

            dragMenuDoingChapters.DragMenuEnded.AddListener(HandleDragMenuSnapped);
            dragMenuDoingChapters.DragMenuSnapCompleted.AddListener(HandleDragMenuSnapCompleted);

            // Plays the zero-duration hide sequence once, so the icon starts out of place and
            // transparent before any bounce.
            HideDoingChapterAddedIcon();
        }

        protected override void StartViewFromViewModel(Modules.Core.Infrastructure.ViewModel viewModel)
        {
            UpdateUI();
        }

        protected override void UpdateViewFromViewModel(Modules.Core.Infrastructure.ViewModel viewModel)
        {
            UpdateUI();
        }

        protected override void DestroyViewFromViewModel(Modules.Core.Infrastructure.ViewModel viewModel)
        {
            DoingChaptersViewModel.ViewingChanged -= HandleViewingChanged;
            DoingChaptersViewModel.DoingChaptersAddedCountIncreased -= HandleDoingChaptersAddedCountIncreased;

            btnToggleViewing.onClick.RemoveAllListeners();
            btnViewDoingChapters.onClick.RemoveAllListeners();
            btnHideDoingChapters.onClick.RemoveAllListeners();

            dragMenuDoingChapters.DragMenuEnded.RemoveAllListeners();
            dragMenuDoingChapters.DragMenuSnapCompleted.RemoveAllListeners();
        }

        private void UpdateUI()
        {
            // Every update retweens the menu to the position for the current shown and viewing
            // flags.
            dragMenuDoingChapters.SetDragMenu(DoingChaptersViewModel.IsShowDoingChaptersDragMenu, DoingChaptersViewModel.IsViewingDoingChapters);
            SetConfirmButton();

            btnHideDoingChapters.gameObject.SetActive(DoingChaptersViewModel.IsViewingDoingChapters);
            imgToggleViewing.sprite = DoingChaptersViewModel.IsViewingDoingChapters ? spriteHideDoingChapters : spriteShowDoingChapters;
            textDoingChaptersCount.text = DoingChaptersViewModel.DoingChaptersCount;

            // Item views are rebuilt only when their count differs from the view model list;
            // otherwise they are rebound in place.
            if (_doingChapterItemViews.Count != DoingChaptersViewModel.DoingChapters.Count)
            {
                CreateDoingChapterItemViews(DoingChaptersViewModel.DoingChapters);
            }

            for (int index = 0; index < DoingChaptersViewModel.DoingChapters.Count; index++)
            {
                _doingChapterItemViews[index].SetDoingChapterItem(DoingChaptersViewModel.DoingChapters[index]);
            }
        }

        private void HandleToggleViewingDoingChapters()
        {
            DoingChaptersViewModel.ToggleViewingDoingChaptersCommand.CheckExecute();
        }

        private void HandleViewDoingChapters()
        {
            DoingChaptersViewModel.ViewDoingChaptersCommand.CheckExecute();
        }

        private void HandleHideDoingChapters()
        {
            DoingChaptersViewModel.HideDoingChaptersCommand.CheckExecute();
        }

        private void HandleViewingChanged()
        {
            ResetScrollRectToTop();
        }

        private void HandleDoingChaptersAddedCountIncreased()
        {
            BounceDoingChapterAddedIcon();
        }

        private void HandleConfirmClicked()
        {
            DoingChaptersViewModel.CheckConfirmSelectedDoingChaptersCommand.CheckExecute();
        }

        private void HandleDragMenuSnapped(bool isNeedSnap)
        {
            // The menu reports only whether the drag passed its threshold; the view model decides
            // what that means for viewing.
            DoingChaptersViewModel.CheckToggleViewingDoingChaptersCommand.CheckExecute(isNeedSnap);
        }

        private void HandleDragMenuSnapCompleted()
        {
            // Runs after each snap tween, switching the panel off when the view model says the
            // menu is not shown, so a fully hidden menu does not stay active.
            rectDoingChapters.gameObject.SetActive(DoingChaptersViewModel.IsShowDoingChaptersDragMenu);
        }

        private void CreateDoingChapterItemViews(IReadOnlyList<DoingChapterViewModel> doingChapterViewModels)
        {
            contentContainer.DestroyChildren();
            _doingChapterItemViews.Clear();
            _doingChapterItemViews.AddRange(doingChapterViewModels.Select(CreateDoingChapterItemView));
        }

        private DoingChapterItemView CreateDoingChapterItemView(DoingChapterViewModel doingChapterViewModel)
        {
            // Instantiate copies the template's active state, so the clone is switched on
            // explicitly.
            GameObject itemObject = Instantiate(doingChapterItemTemplate, contentContainer);
            itemObject.SetActive(true);
            return itemObject.GetComponent<DoingChapterItemView>();
        }

        private void SetConfirmButton()
        {
            // A confirm button that is not interactable maps to the Inactive state.
            CommonButton.ButtonState confirmButtonState = DoingChaptersViewModel.IsConfirmButtonInteractable ? CommonButton.ButtonState.Interactable : CommonButton.ButtonState.Inactive;
            btnConfirm.SetButtonState(confirmButtonState);
        }

        private Sequence HideDoingChapterAddedIcon()
        {
            // Zero-duration tweens finish at once, so this sequence snaps the icon to its hidden
            // position and full transparency. It is used alone at init and as the first step of a
            // bounce.
            return DOTween.Sequence()
                .Join(rectDoingChaptersAdded.DOAnchorPosY(AddedIconHiddenPosition, 0))
                .Join(imgDoingChaptersAdded.DOFade(0, 0));
        }

        private void BounceDoingChapterAddedIcon()
        {
            // Timeline: instant reset, then a 0.25 s rise to 0 while fading in, then after a 0.1 s
            // delay a 0.65 s fall back while fading out.
            Sequence resetSequence = HideDoingChapterAddedIcon();

            // 팝업 나타나기
            Sequence appearSequence = DOTween.Sequence()
                .Join(rectDoingChaptersAdded.DOAnchorPosY(0, 0.25f).SetEase(Ease.OutSine))
                .Join(imgDoingChaptersAdded.DOFade(1, 0.25f).SetEase(Ease.OutSine));

            // 팝업 사라지기
            Sequence disappearSequence = DOTween.Sequence()
                .Join(rectDoingChaptersAdded.DOAnchorPosY(AddedIconHiddenPosition, 0.65f).SetEase(Ease.OutSine))
                .Join(imgDoingChaptersAdded.DOFade(0, 0.65f).SetEase(Ease.OutSine))
                .SetDelay(0.1f);

            // Kills a bounce still running, so a quick second increase restarts from the hidden
            // state instead of two sequences fighting over the icon.
            _doingChaptersAddedSequence?.Kill();
            _doingChaptersAddedSequence = DOTween.Sequence();
            _doingChaptersAddedSequence.Append(resetSequence)
                .Append(appearSequence)
                .Append(disappearSequence)
                .OnComplete(() =>
                {
                    _doingChaptersAddedSequence = null;
                });
        }

        private void ResetScrollRectToTop()
        {
            // In a Unity ScrollRect a vertical normalized position of 1 is the top of the content.
            contentScrollRect.verticalNormalizedPosition = 1;
        }
    }
}
