/*
 * Shows one chapter row that the user can mark for selection unless the chapter is already
 * finished. It builds on ContentItemView's name, colour and selection display, then applies
 * finished-state styling on top. It also reroutes the row click to the chapter's own toggle
 * command instead of the base ContentSelected event.
 */
using UnityEngine;
using UnityEngine.UI;
using ViewModels.Contents.ContentChoose;

namespace Views.Contents.Components
{
    public class ChapterItemView : ContentItemView
    {
        [SerializeField] private Image imgBackground;
        [SerializeField] private GameObject gameObjectSelectBox;
        [SerializeField] private Image imgFinished;
        [SerializeField] private Color colorTextContentFinished;
        [SerializeField] private Color colorBackgroundNormal;
        [SerializeField] private Color colorBackgroundFinished;

        private ChapterViewModel ChapterViewModel
        {
            get { return (ChapterViewModel)ContentViewModel; }
        }

        public override void SetContentItem(ContentViewModel contentViewModel)
        {
            base.SetContentItem(contentViewModel);

            // A finished chapter shows the finished icon instead of the select box, uses the
            // finished background, and cannot be clicked.
            gameObjectSelectBox.SetActive(ChapterViewModel.IsNotFinished);
            imgFinished.gameObject.SetActive(ChapterViewModel.IsFinished);
            // The icon sprite is loaded from FinishedIconPath on every refresh, whether or not the
            // icon is shown.
            imgFinished.sprite = (Sprite)Singleton<ResourcesManager>.Instance.GetResources(ChapterViewModel.FinishedIconPath, null);
            if (ChapterViewModel.IsFinished)
                textContentName.color = colorTextContentFinished;

            imgBackground.color = ChapterViewModel.IsFinished ? colorBackgroundFinished : colorBackgroundNormal;
            btnSelectContent.interactable = ChapterViewModel.IsNotFinished;
        }

        /// <summary>
        /// Overrides the base wiring so a row click toggles the chapter through its command rather
        /// than raising ContentSelected. The improper-grade tip button keeps the base handler.
        /// </summary>
        protected override void AddListeners()
        {
            btnSelectContent.onClick.AddListener(HandleChapterClicked);
            btnImproperGradeInfo.onClick.AddListener(HandleButtonImproperGradeInfoClicked);
        }

        private void HandleChapterClicked()
        {
            ChapterViewModel.ToggleChapterCommand.CheckExecute();
        }
    }
}
