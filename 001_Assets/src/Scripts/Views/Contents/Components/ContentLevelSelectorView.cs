/*
 * A horizontal, snap-to-cell level picker built on a ScrollRect on the same object. Cells are
 * spaced evenly in normalized scroll position: with five cells the step is 0.25, so cell i sits at
 * i × 0.25. SetSelectorItems builds or refills the cells and animates to the selected one.
 * Dragging is clamped so it cannot pass the highest interactable cell. On drag end, the position
 * is rounded to the nearest cell, which is reported through CellLevelSelected. Every position
 * change during a drag or an animation is also reported through ContentLevelDragged.
 */
using DG.Tweening;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace Views.Contents.Components
{
    public sealed class ContentLevelSelectorView : MonoBehaviour, IDragHandler, IEndDragHandler
    {
        public class ContentLevelDraggedEvent : UnityEvent<float> { }

        [SerializeField] private RectTransform contentContainer;
        [SerializeField] private GameObject selectorItemTemplate;

        private readonly List<ContentLevelSelectorItemView> _selectorItemViews = new List<ContentLevelSelectorItemView>();

        /// <summary>
        /// Set by SetSelectorItems and read on each drag to cap how far right the user can scroll.
        /// </summary>
        private int _maxInteractableIndex;

        /// <summary>
        /// The step between adjacent cells in normalized position: 1 / (count − 1), with the
        /// divisor kept at least 1. Both 0 and 1 cells therefore give a step of 1.
        /// </summary>
        private float NormalizedItemOffset => 1f / Mathf.Max(1, _selectorItemViews.Count - 1);
        
        public ContentLevelSelectorItemView.ItemSelectedEvent CellLevelSelected { get; } =
            new ContentLevelSelectorItemView.ItemSelectedEvent();

        public ContentLevelDraggedEvent ContentLevelDragged { get; }  = new ContentLevelDraggedEvent();

        public void SetSelectorItems(int selectedItemIndex, int maxInteractableIndex,
            IReadOnlyList<ContentLevelSelectorItemView.SelectorItemData> selectorItemsData)
        {
            _maxInteractableIndex = maxInteractableIndex;

            // Cells are recreated only when the count changes; otherwise the existing cells are
            // refilled in order.
            if (_selectorItemViews.Count != selectorItemsData.Count)
            {
                CreateSelectorItemViews(selectorItemsData);
            }

            for (var i = 0; i < _selectorItemViews.Count; i++)
            {
                _selectorItemViews[i].SetItem(selectorItemsData[i]);
            }

            ScrollToItemAtIndex(selectedItemIndex);
        }

        /// <summary>
        /// Sets the position directly without raising ContentLevelDragged.
        /// </summary>
        public void DragToHorizontalNormalizedPosition(float horizontalNormalizedPosition)
        {
            GetComponent<ScrollRect>().horizontalNormalizedPosition = horizontalNormalizedPosition;
        }

        public void OnDrag(PointerEventData eventData)
        {
            // Clamp first, so the position reported below is already within the allowed range.
            LimitDragToMaxSelectableIndex(_maxInteractableIndex);

            var scrollContainer = GetComponent<ScrollRect>();
            var horizontalPosition = scrollContainer.horizontalNormalizedPosition;

            OnContentLevelDragged(horizontalPosition);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            var scrollContainer = GetComponent<ScrollRect>();
            var horizontalPosition = scrollContainer.horizontalNormalizedPosition;

            var itemOffset = NormalizedItemOffset / 2f;
            // Rounds to the nearest cell by counting half-steps. With five cells the half-step is
            // 0.125. Position 0.3 gives (2.4 + 1) / 2 = 1.7, truncated to cell 1 at 0.25. Position
            // 0.4 gives (3.2 + 1) / 2 = 2.1, truncated to cell 2 at 0.5.
            var index = (int) (((horizontalPosition / itemOffset) + 1f) / 2f);
            
            OnSelectCellLevel(index);
            // Re-enables the ScrollRect in case the clamp disabled it during the drag.
            scrollContainer.enabled = true;
        }

        private void CreateSelectorItemViews(IReadOnlyList<ContentLevelSelectorItemView.SelectorItemData> selectorItemsData)
        {
            contentContainer.DestroyChildren();
            _selectorItemViews.Clear();

            _selectorItemViews.AddRange(selectorItemsData.Select(CreateSelectorItemView));
        }

        private void LimitDragToMaxSelectableIndex(int maxSelectableIndex)
        {
            var scrollContainer = GetComponent<ScrollRect>();
            // Example: with five cells and max index 2, the limit is 0.5. A position of 0.6 is
            // pulled back to 0.5, and the ScrollRect is turned off for the rest of the drag so it
            // stops moving further right.
            var maxPositionLimit = NormalizedItemOffset * maxSelectableIndex;
            var horizontalPosition = scrollContainer.horizontalNormalizedPosition;
            scrollContainer.horizontalNormalizedPosition = horizontalPosition <= maxPositionLimit
                ? horizontalPosition
                : maxPositionLimit;
            
            scrollContainer.enabled = horizontalPosition <= maxPositionLimit;
        }

        private void ScrollToItemAtIndex(int index)
        {
            // Out-of-range indexes, including any index when there are no cells, leave the scroll
            // position unchanged.
            if (index < 0 || index >= _selectorItemViews.Count)
                return;

            var scrollRect = GetComponent<ScrollRect>();
            var itemOffset = NormalizedItemOffset * index;
            // Animates over half a second and reports every intermediate position. The exact
            // target is reported once more on completion, so listeners end on the cell's position.
            scrollRect
            .DOHorizontalNormalizedPos(itemOffset, 0.5f)
                .OnUpdate(() => OnContentLevelDragged(scrollRect.horizontalNormalizedPosition))
                .OnComplete(() => OnContentLevelDragged(itemOffset));
        }

        private ContentLevelSelectorItemView CreateSelectorItemView(
            ContentLevelSelectorItemView.SelectorItemData selectorItemData)
        {
            var itemObject = Instantiate(selectorItemTemplate, contentContainer);
            itemObject.SetActive(true);

            var itemView = itemObject.GetComponent<ContentLevelSelectorItemView>();
            // A cell tap and the end of a drag both go out through CellLevelSelected.
            itemView.ItemSelected.AddListener(OnSelectCellLevel);
            return itemView;
        }

        private void OnSelectCellLevel(int index)
        {
            CellLevelSelected.Invoke(index);
        }

        private void OnContentLevelDragged(float horizontalNormalizedPosition)
        {
            ContentLevelDragged.Invoke(horizontalNormalizedPosition);
        }
    }
}
