/*
 * Base panel that lists content items vertically and routes row selection to its
 * ContentsViewModel. SetContentsPanel reuses the row views when the item count is unchanged and
 * recreates them otherwise. It then fills each row and forces an immediate layout rebuild. Each
 * row's ContentSelected is wired once, when the row is created, to the view model's select
 * command. ResetScrollRectToSelectedItemOrTop uses the same even spacing to scroll the selected
 * row into view.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using ViewModels.Contents.ContentChoose;

namespace Views.Contents.Components
{
    public class ContentsPanelView : MonoBehaviour
    {
        [SerializeField] private RectTransform contentContainer;
        [SerializeField] private ScrollRect contentScrollRect;
        [SerializeField] private GameObject contentItemTemplate;

        private readonly List<ContentItemView> _contentItemViews = new List<ContentItemView>();

        /// <summary>
        /// The step between rows in normalized scroll position: 1 / (count − 1), with the divisor
        /// kept at least 1.
        /// </summary>
        private float NormalizedItemOffset => 1f / Mathf.Max(1, _contentItemViews.Count - 1);
        protected ContentsViewModel ContentsViewModel { get; set; }

        public virtual void SetContentsPanel(ContentsViewModel contentsViewModel)
        {
            ContentsViewModel = contentsViewModel;
            
            if (_contentItemViews.Count != contentsViewModel.Contents.Count)
                CreateSelectorItemViews(contentsViewModel.Contents);

            // This relies on the row and item counts matching, which the rebuild above ensures.
            for (var i = 0; i < contentsViewModel.Contents.Count; i++)
                _contentItemViews[i].SetContentItem(contentsViewModel.Contents[i]);

            RefreshContentContainer();
        }

        public void ResetScrollRectToSelectedItemOrTop()
        {
            // Vertical normalized position 1 is the top, so row i maps to 1 − i × step. For
            // example, five rows with row 2 selected give 1 − 2 × 0.25 = 0.5. With nothing
            // selected the list returns to the top.
            var itemPosition = ContentsViewModel.HasSelectedContent
                ? 1 - NormalizedItemOffset * ContentsViewModel.SelectedContentIndex
                : 1;

            contentScrollRect.verticalNormalizedPosition = itemPosition;
        }

        private void CreateSelectorItemViews(IReadOnlyList<ContentViewModel> contentViewModels)
        {
            contentContainer.DestroyChildren();
            _contentItemViews.Clear();

            _contentItemViews.AddRange(contentViewModels.Select(CreateContentItemView));
        }

        private ContentItemView CreateContentItemView(ContentViewModel contentViewModel)
        {
            var contentItem = Instantiate(contentItemTemplate, contentContainer);
            contentItem.SetActive(true);

            var contentItemView = contentItem.GetComponent<ContentItemView>();
            // Wired only when a row is created, so reused rows do not collect duplicate listeners.
            contentItemView.ContentSelected.AddListener(OnSelectContent);
            return contentItemView;
        }

        private void RefreshContentContainer()
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(contentContainer);
        }

        private void OnSelectContent(int index)
        {
            ContentsViewModel.CheckSelectContentAtIndexCommand.CheckExecute(index);
        }
    }
}
