/*
 * Shows one chapter group as a header plus a list of chapter rows, one row per chapter view model
 * in the group. A ChapterItemView is built for each chapter only when the row count changes;
 * otherwise the existing rows are reused and refilled. After every refresh the chapters
 * container's layout is rebuilt at once, so the group's height matches its rows in the same frame.
 */
using TMPro;
using DG.Tweening;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using ViewModels.Contents.ContentChoose;
using System.Collections.Generic;

namespace Views.Contents.Components
{
    public class ChapterGroupItemView : ContentItemView
    {
        [SerializeField] private GameObject chapterGroupNameContainer;
        [SerializeField] private RectTransform chaptersContainer;
        [SerializeField] private GameObject chapterItemTemplate;

        private readonly List<ChapterItemView> _chapterItemViews = new List<ChapterItemView>();

        private ChapterGroupViewModel ChapterGroupViewModel => (ChapterGroupViewModel)ContentViewModel;

        public override void SetContentItem(ContentViewModel contentViewModel)
        {
            ContentViewModel = contentViewModel;

            chapterGroupNameContainer.SetActive(ChapterGroupViewModel.IsShowChapterGroupName);

            textContentName.text = ChapterGroupViewModel.ContentName;

            // Rows are rebuilt only when the count differs: three existing rows for three chapters
            // are kept and refilled, while three rows for four chapters are all destroyed and four
            // new rows are made.
            if (_chapterItemViews.Count != ChapterGroupViewModel.Chapters.Count)
            {
                // The name container lives inside chaptersContainer, so it is moved out before
                // that container's children are cleared. It is then put back as sibling 0 so it
                // stays above the chapter rows.
                chapterGroupNameContainer.transform.SetParent(transform);

                CreateChapterItemViews(ChapterGroupViewModel.Chapters);

                chapterGroupNameContainer.transform.SetParent(chaptersContainer);
                chapterGroupNameContainer.transform.SetSiblingIndex(0);
            }

            // This relies on the row count equalling the chapter count, which the rebuild above
            // guarantees.
            for (var i = 0; i < ChapterGroupViewModel.Chapters.Count; i++)
                _chapterItemViews[i].SetContentItem(ChapterGroupViewModel.Chapters[i]);

            RefreshContentContainer();
        }

        /// <summary>
        /// Replaces the base registration with nothing, so the base class wires no click handlers
        /// on a group item.
        /// </summary>
        protected override void AddListeners()
        {
        }

        private void CreateChapterItemViews(IReadOnlyList<ChapterViewModel> chapterViewModels)
        {
            chaptersContainer.DestroyChildren();
            _chapterItemViews.Clear();

            _chapterItemViews.AddRange(chapterViewModels.Select(CreateChapterItemView));
        }

        private ChapterItemView CreateChapterItemView(ChapterViewModel chapterViewModel)
        {
            var chapterItem = Instantiate(chapterItemTemplate, chaptersContainer);
            chapterItem.SetActive(true);

            var chapterItemView = chapterItem.GetComponent<ChapterItemView>();
            return chapterItemView;
        }

        private void RefreshContentContainer()
        {
            // Forces the layout to be computed now instead of at the next canvas update, so the
            // content size is correct right after the rows change.
            LayoutRebuilder.ForceRebuildLayoutImmediate(chaptersContainer);
        }
    }
}
