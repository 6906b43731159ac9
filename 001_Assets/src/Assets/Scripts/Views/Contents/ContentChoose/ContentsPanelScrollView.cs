/*
 * Shows one panel per contents view model in a horizontal ScrollRect and keeps scrolling and the
 * view model's selection in agreement. UpdateUI rebuilds panels when the count changes, rebinds
 * each by index and tweens to the selected level. Dragging is clamped so it cannot pass the
 * highest interactable level. On release the position is rounded to the nearest panel and sent as
 * a selection request. Scroll positions from drags and tweens are rebroadcast through
 * ContentsPanelDragged.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ViewModels.Contents.ContentChoose;
using Views.Base;
using Views.Contents.Components;

namespace Views.Contents.ContentChoose
{
    public sealed class ContentsPanelScrollView : View, IDragHandler, IEndDragHandler
    {
        public class ContentsPanelDraggedEvent : UnityEngine.Events.UnityEvent<float> { }

        [SerializeField] private RectTransform contentContainer;

        [SerializeField] private GameObject contentsPanelTemplate;
        [SerializeField] private GameObject chapterGroupsPanelTemplate;

        public ContentsPanelDraggedEvent ContentsPanelDragged { get; } = new ContentsPanelDraggedEvent();

        private readonly List<ContentsPanelView> _contentsPanelViews = new List<ContentsPanelView>();

        /// <summary>
        /// Normalized distance between neighbouring panels: 5 panels give 0.25; with 0 or 1 panels
        /// the divisor is held at 1, so the result is 1 rather than a division by zero or a
        /// negative.
        /// </summary>
        private float NormalizedItemOffset => 1f / Mathf.Max(1, _contentsPanelViews.Count - 1);

        private ContentsScrollNavigationViewModel ContentsScrollNavigationViewModel => (ContentsScrollNavigationViewModel)ViewModel;

        protected override void InitViewFromViewModel(Modules.Core.Infrastructure.ViewModel viewModel)
        {
            ContentsScrollNavigationViewModel.ContentLevelChanged += HandleContentLevelChanged;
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
            ContentsScrollNavigationViewModel.ContentLevelChanged -= HandleContentLevelChanged;
        }

        public void DragToHorizontalNormalizedPosition(float horizontalNormalizedPosition)
        {
            // Sets the position directly, with no clamping and no ContentsPanelDragged event.
            GetComponent<ScrollRect>().horizontalNormalizedPosition = horizontalNormalizedPosition;
        }

        public void OnDrag(PointerEventData eventData)
        {
            // Clamping runs before the position is read, so listeners never see a position past
            // the allowed level.
            LimitDragToMaxSelectableIndex(ContentsScrollNavigationViewModel.MaxInteractableContentLevelIndex);

            float horizontalNormalizedPosition = GetComponent<ScrollRect>().horizontalNormalizedPosition;
            OnContentsPanelDragged(horizontalNormalizedPosition);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            ScrollRect scrollRect = GetComponent<ScrollRect>();
            float horizontalNormalizedPosition = scrollRect.horizontalNormalizedPosition;
            float normalizedItemOffset = NormalizedItemOffset;

            float halfNormalizedItemOffset = normalizedItemOffset / 2;

            // Rounds to the nearest panel, halves going up: with offset 0.25, position 0.3 gives
            // (2.4 + 1) / 2 = 1.7, index 1, and 0.4 gives 2.1, index 2. A small overscroll below 0
            // truncates toward zero and stays at index 0.
            int index = (int)((horizontalNormalizedPosition / halfNormalizedItemOffset + 1) / 2); // first + 1 = 1, second + 1 = 3, third + 1 = 5....
            HandleContentLevelSelected(index);

            // Re-enables the ScrollRect that LimitDragToMaxSelectableIndex may have disabled
            // during the drag.
            scrollRect.enabled = true;
        }

        private void UpdateUI()
        {
            // Panels are rebuilt only when the count differs; otherwise existing ones are reused
            // and rebound.
            if (_contentsPanelViews.Count != ContentsScrollNavigationViewModel.ContentsViewModels.Count)
            {
                CreateContentsPanelViews(ContentsScrollNavigationViewModel.ContentsViewModels);
            }

            for (int index = 0; index < _contentsPanelViews.Count; index++)
            {
                _contentsPanelViews[index].SetContentsPanel(ContentsScrollNavigationViewModel.ContentsViewModels[index]);
            }

            ScrollToItemAtIndex(ContentsScrollNavigationViewModel.SelectedContentLevelIndex);
        }

        private void CreateContentsPanelViews(IReadOnlyList<ContentsViewModel> contentsViewModels)
        {
            contentContainer.DestroyChildren();
            _contentsPanelViews.Clear();
            _contentsPanelViews.AddRange(contentsViewModels.Select(CreateContentsPanelView));
        }

        private void LimitDragToMaxSelectableIndex(int maxSelectableIndex)
        {
            ScrollRect scrollRect = GetComponent<ScrollRect>();

            float normalizedItemOffset = NormalizedItemOffset;
            // With 5 panels and max index 2 the limit is 0.5. A drag reaching 0.6 is set back to
            // 0.5 and the ScrollRect is disabled, stopping further scrolling until the drag ends.
            float maxAllowedHorizontalNormalizedPosition = normalizedItemOffset * maxSelectableIndex;

            float currentHorizontalNormalizedPosition = scrollRect.horizontalNormalizedPosition;
            scrollRect.horizontalNormalizedPosition = currentHorizontalNormalizedPosition <= maxAllowedHorizontalNormalizedPosition ? currentHorizontalNormalizedPosition : maxAllowedHorizontalNormalizedPosition;

            scrollRect.enabled = currentHorizontalNormalizedPosition <= maxAllowedHorizontalNormalizedPosition;
        }

        private void ScrollToItemAtIndex(int index)
        {
            // Out-of-range indexes, including any index while no panels exist, leave the scroll
            // position unchanged.
            if (index < 0 || index >= _contentsPanelViews.Count)
            {
                return;
            }

            ScrollRect scrollRect = GetComponent<ScrollRect>();
            float itemOffset = NormalizedItemOffset * index;

            scrollRect.DOHorizontalNormalizedPos(itemOffset, 0.5f)
                .OnUpdate(() =>
                {
                    float horizontalNormalizedPosition = scrollRect.horizontalNormalizedPosition;
                    OnContentsPanelDragged(horizontalNormalizedPosition);
                })
                .OnComplete(() =>
                {
                    // The final report uses the target offset itself rather than reading it back
                    // from the ScrollRect.
                    OnContentsPanelDragged(itemOffset);
                });
        }

        private ContentsPanelView CreateContentsPanelView(ContentsViewModel contentsViewModel)
        {
            // Chapter group view models get their own template. Instantiate copies the template's
            // active state, so the clone is switched on explicitly.
            GameObject panelObject = Instantiate(contentsViewModel is ChapterGroupsViewModel ? chapterGroupsPanelTemplate : contentsPanelTemplate, contentContainer);
            panelObject.SetActive(true);
            return panelObject.GetComponent<ContentsPanelView>();
        }

        private void HandleContentLevelSelected(int index)
        {
            ContentsScrollNavigationViewModel.CheckSelectContentLevelAtIndexCommand.CheckExecute(index);
        }

        private void HandleContentLevelChanged()
        {
            // Indexes the panel list directly, so the selected index must lie within the panels
            // already built.
            _contentsPanelViews[ContentsScrollNavigationViewModel.SelectedContentLevelIndex].ResetScrollRectToSelectedItemOrTop();
        }

        private void OnContentsPanelDragged(float horizontalNormalizedPosition)
        {
            ContentsPanelDragged?.Invoke(horizontalNormalizedPosition);
        }
    }
}
