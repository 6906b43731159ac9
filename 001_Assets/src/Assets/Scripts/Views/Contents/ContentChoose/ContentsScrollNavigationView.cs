/*
 * Wraps ContentsPanelScrollView with previous and next buttons that share its view model. Button
 * clicks become select-previous and select-next commands. The child's ContentsPanelDragged
 * positions are re-raised from this view's own event, and DragToPosition pushes a position back
 * into the child. Lifecycle calls are passed on in order: listeners are added before the child is
 * initialized, this view's UI updates before the child starts, and listeners are removed before
 * the child is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using ViewModels.Contents.ContentChoose;
using Views.Base;
using Views.Contents.Components;

namespace Views.Contents.ContentChoose
{
    public class ContentsScrollNavigationView : View
    {
        public ContentsPanelScrollView.ContentsPanelDraggedEvent ContentsPanelDragged { get; } = new ContentsPanelScrollView.ContentsPanelDraggedEvent();

        [SerializeField] private ContentsPanelScrollView contentsPanelScrollView;

        [SerializeField] private Button btnNext;
        [SerializeField] private Button btnPrev;

        [SerializeField] private Animator animPrev;
        [SerializeField] private Animator animNext;

        [SerializeField] private Sprite spriteButtonNormal;
        [SerializeField] private Sprite spriteButtonDisabled;

        private static readonly int AnimIsMirror = Animator.StringToHash("IsMirror");

        private ContentsScrollNavigationViewModel ContentsScrollNavigationViewModel => (ContentsScrollNavigationViewModel) ViewModel;

        public void DragToPosition(float horizontalNormalizedPosition)
        {
            contentsPanelScrollView.DragToHorizontalNormalizedPosition(horizontalNormalizedPosition);
        }

        protected override void InitViewFromViewModel(Modules.Core.Infrastructure.ViewModel viewModel)
        {
            AddListeners();

            // The child is initialized with the same view model, so both views read one
            // ContentsScrollNavigationViewModel.
            contentsPanelScrollView.InitView(viewModel, true);

            // The two arrow animators get opposite IsMirror values: false for previous, true for
            // next.
            animPrev.SetBool(AnimIsMirror, false);
            animNext.SetBool(AnimIsMirror, true);
        }

        protected override void StartViewFromViewModel(Modules.Core.Infrastructure.ViewModel viewModel)
        {
            UpdateUI();
            contentsPanelScrollView.StartView();
        }

        protected override void UpdateViewFromViewModel(Modules.Core.Infrastructure.ViewModel viewModel)
        {
            UpdateUI();
        }

        protected override void DestroyViewFromViewModel(Modules.Core.Infrastructure.ViewModel viewModel)
        {
            RemoveListeners();
            contentsPanelScrollView.DestroyView();
        }

        private void AddListeners()
        {
            btnNext.onClick.AddListener(HandleSelectNextLevel);
            btnPrev.onClick.AddListener(HandleSelectPrevLevel);

            contentsPanelScrollView.ContentsPanelDragged.AddListener(HandleContentsPanelDragged);
        }

        private void RemoveListeners()
        {
            // RemoveAllListeners clears every listener on these events, including any added
            // outside this class.
            btnNext.onClick.RemoveAllListeners();
            btnPrev.onClick.RemoveAllListeners();

            contentsPanelScrollView.ContentsPanelDragged.RemoveAllListeners();
        }

        private void UpdateUI()
        {
            // Both buttons' visibility follows the view model, but only the next button has a
            // disabled look: when not interactable it takes the disabled sprite and its animator
            // is disabled.
            btnNext.gameObject.SetActive(ContentsScrollNavigationViewModel.IsShowNextButton);
            btnPrev.gameObject.SetActive(ContentsScrollNavigationViewModel.IsShowPrevButton);

            btnNext.image.sprite = ContentsScrollNavigationViewModel.IsNextButtonInteractable ? spriteButtonNormal : spriteButtonDisabled;
            animNext.enabled = ContentsScrollNavigationViewModel.IsNextButtonInteractable;
        }

        private void HandleSelectNextLevel()
        {
            ContentsScrollNavigationViewModel.SelectNextContentLevelCommand.CheckExecute();
        }

        private void HandleSelectPrevLevel()
        {
            ContentsScrollNavigationViewModel.SelectPrevContentLevelCommand.CheckExecute();
        }

        private void HandleContentsPanelDragged(float horizontalNormalizedPosition)
        {
            ContentsPanelDragged?.Invoke(horizontalNormalizedPosition);
        }
    }
}
