/*
 * Base row view for a selectable content item. It shows the item's name, whether it is selected,
 * and an improper-grade styling with a tip button. Awake calls the virtual AddListeners, so
 * subclasses can replace the click handling. By default a row click raises ContentSelected with
 * the item's ContentIndex, which ContentsPanelView forwards to its view model. SetContentItem must
 * be called before any click, because the handlers read the view model it stores.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using ViewModels.Contents.ContentChoose;

namespace Views.Contents.Components
{
    public class ContentItemView : MonoBehaviour
    {
        /// <summary>
        /// Carries the content index of the clicked row.
        /// </summary>
        public class ContentSelectedEvent : UnityEvent<int> { }

        [SerializeField] private Image imgSelectFrame;
        [SerializeField] protected TMP_Text textContentName;
        [SerializeField] private Image imgSelected;
        [SerializeField] protected Button btnSelectContent;
        [SerializeField] protected Button btnImproperGradeInfo;
        [SerializeField] protected Color colorTextContentNormal;
        [SerializeField] private Color colorTextContentImproperGrade;
        [SerializeField] private Color colorSelectFrameNormal;
        [SerializeField] private Color colorSelectFrameImproperGrade;
        
        protected ContentViewModel ContentViewModel { get; set; }
        /// <summary>
        /// Created once per view and never replaced, so listeners added when the row is built stay
        /// attached across refreshes.
        /// </summary>
        public ContentSelectedEvent ContentSelected { get; } = new ContentSelectedEvent();

        private void Awake()
        {
            AddListeners();
        }

        public virtual void SetContentItem(ContentViewModel contentViewModel)
        {
            ContentViewModel = contentViewModel;
            textContentName.text = contentViewModel.ContentName;
            // Improper grade switches both the name colour and the selection-frame colour, and
            // reveals the tip button. Otherwise the normal colours are used and the button is
            // hidden.
            textContentName.color = ContentViewModel.IsImproperGrade ? colorTextContentImproperGrade : colorTextContentNormal;

            imgSelected.gameObject.SetActive(contentViewModel.IsSelected);
            imgSelectFrame.color = ContentViewModel.IsImproperGrade ? colorSelectFrameImproperGrade : colorSelectFrameNormal;
            btnImproperGradeInfo.gameObject.SetActive(ContentViewModel.IsImproperGrade);
        }

        /// <summary>
        /// Runs from Awake, once per instance, so handlers are not added twice when the row is
        /// refreshed.
        /// </summary>
        protected virtual void AddListeners()
        {
            btnSelectContent.onClick.AddListener(HandleSelectContentClicked);
            btnImproperGradeInfo.onClick.AddListener(HandleButtonImproperGradeInfoClicked);
        }

        private void HandleSelectContentClicked()
        {
            ContentSelected.Invoke(ContentViewModel.ContentIndex);
        }

        protected void HandleButtonImproperGradeInfoClicked()
        {
            ContentViewModel.ShowImproperGradeTipCommand.CheckExecute();
        }
    }
}
