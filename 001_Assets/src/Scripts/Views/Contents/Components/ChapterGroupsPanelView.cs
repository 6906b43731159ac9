/*
 * Extends the contents panel for chapter groups with a select-all toggle and a search box that
 * expands over it. Awake routes every button and input-field event to a command on the
 * ChapterGroupsViewModel. SetContentsPanel pulls the model's state back into the widgets: the
 * checkbox colours, which of the search and cancel buttons is visible, the keyword text, and the
 * search block's width. The view keeps no state of its own, so each model change must be followed
 * by another SetContentsPanel call to show up.
 */
using TMPro;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Extensions.Tweening;
using ViewModels.Contents.ContentChoose;

namespace Views.Contents.Components
{
    public class ChapterGroupsPanelView : ContentsPanelView
    {
        [SerializeField] private Button btnSelectAll;
        [SerializeField] private RectTransform rectBlockSelectAll;
        [SerializeField] private Image imgSelectAllBox;
        [SerializeField] private Image imgSelectAllFrame;
        [SerializeField] private Image imgSelectAllChecked;
        [SerializeField] private RectTransform rectBlockSearch;
        [SerializeField] private TMP_InputField inputFieldSearch;
        [SerializeField] private Button btnSearch;
        [SerializeField] private Button btnCancelSearch;
        [SerializeField] private Color colorBoxUnChecked;
        [SerializeField] private Color colorFrameUnChecked;
        [SerializeField] private Color colorBoxChecked;
        [SerializeField] private Color colorFrameChecked;

        private ChapterGroupsViewModel ChapterGroupsViewModel => (ChapterGroupsViewModel)ContentsViewModel;

        private void Awake()
        {
            // Listeners are added once in Awake and read the view model through the property at
            // click time, so a later SetContentsPanel call retargets them without re-registering.
            btnSelectAll.onClick.AddListener(HandleSelectAllClicked);
            inputFieldSearch.onValueChanged.AddListener(HandleKeywordInput);
            inputFieldSearch.onSelect.AddListener(HandleSearchBoxFocused);
            inputFieldSearch.onDeselect.AddListener(HandleSearchBoxDeFocused);
            btnSearch.onClick.AddListener(HandleSearchClicked);
            btnCancelSearch.onClick.AddListener(HandleCancelSearchClicked);
        }

        public override void SetContentsPanel(ContentsViewModel contentsViewModel)
        {
            // The base fills and lays out the content rows first. The toggle and search box are
            // then set from the same view model.
            base.SetContentsPanel(contentsViewModel);
            SetSelectAllButton();
            SetSearchBox();
        }

        private void SetSelectAllButton()
        {
            // When every chapter is selected, the checked box and frame colours are used and the
            // check mark is shown. Otherwise the unchecked colours are used and the mark is
            // hidden.
            var isGreenButton = ChapterGroupsViewModel.IsAllChaptersSelected;
            imgSelectAllBox.color = isGreenButton ? colorBoxChecked : colorBoxUnChecked;
            imgSelectAllFrame.color = isGreenButton ? colorFrameChecked : colorFrameUnChecked;
            imgSelectAllChecked.gameObject.SetActive(isGreenButton);
        }

        private void SetSearchBox()
        {
            // While the search box is active, the select-all block is hidden and the search block
            // takes its space (see AdjustRectBlockSearchAnchors). Only one of the search and
            // cancel buttons is ever visible, chosen by whether a search is in progress.
            rectBlockSelectAll.gameObject.SetActive(!ChapterGroupsViewModel.IsSearchBoxActivated);
            btnSearch.gameObject.SetActive(!ChapterGroupsViewModel.IsSearchBoxSearching);
            btnCancelSearch.gameObject.SetActive(ChapterGroupsViewModel.IsSearchBoxSearching);

            inputFieldSearch.text = ChapterGroupsViewModel.SearchKeyword;

            AdjustRectBlockSearchAnchors(ChapterGroupsViewModel.IsSearchBoxActivated);
        }

        /// <summary>
        /// Only the left anchor moves. If the box is focused it goes to 0, so the search block
        /// spans from the left edge. Otherwise it goes to the select-all block's right anchor, so
        /// it sits beside that block. For example, with select-all anchorMax.x 0.3, the left edge
        /// moves between 0.3 and 0. The move is a half-second OutExpo DOTween animation, and the
        /// vertical anchor is kept.
        /// </summary>
        private void AdjustRectBlockSearchAnchors(bool isSearchBoxFocused)
        {
            var anchorMax = rectBlockSelectAll.anchorMax.x;
            var anchorMinX = isSearchBoxFocused ? 0 : anchorMax;
            var anchorMinY = rectBlockSearch.anchorMin.y;
            var anchorMin = new Vector2(anchorMinX, anchorMinY);
            rectBlockSearch.DOAnchorMin(anchorMin, 0.5f).SetEase(Ease.OutExpo);
        }

        private void HandleSelectAllClicked()
        {
            ChapterGroupsViewModel.ToggleSelectAllChaptersCommand.CheckExecute();
        }

        /// <summary>
        /// The string passed by onSelect and onDeselect is ignored. Only the focus change matters.
        /// </summary>
        private void HandleSearchBoxFocused(string value)
        {
            ChapterGroupsViewModel.ActivateSearchBoxCommand.CheckExecute();
        }

        private void HandleSearchBoxDeFocused(string value)
        {
            ChapterGroupsViewModel.DeActivateSearchBoxCommand.CheckExecute();
        }

        /// <summary>
        /// Called on every text change, so searching follows typing keystroke by keystroke.
        /// </summary>
        private void HandleKeywordInput(string keyword)
        {
            ChapterGroupsViewModel.SearchChapterCommand.CheckExecute(keyword);
        }

        /// <summary>
        /// Sends the current text through the same command that typing uses.
        /// </summary>
        private void HandleSearchClicked()
        {
            HandleKeywordInput(inputFieldSearch.text);
        }

        private void HandleCancelSearchClicked()
        {
            ChapterGroupsViewModel.CancelSearchChapterCommand.CheckExecute();
        }
    }
}
