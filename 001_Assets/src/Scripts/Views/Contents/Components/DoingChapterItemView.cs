/*
 * Shows a chapter that is in progress, with its name, an improper-grade colour, and a tip button
 * shown only for that case. Listeners are added once in Awake. They act on whichever view model
 * was passed to the latest SetDoingChapterItem call: the remove button runs that model's remove
 * command and the tip button runs its tip command.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ViewModels.Contents.ContentChoose;

namespace Views.Contents.Components
{
    public sealed class DoingChapterItemView : MonoBehaviour
    {
        [SerializeField] private TMP_Text textDoingChapterName;
        [SerializeField] private AreaButton btnRemoveDoingChapter;
        [SerializeField] private Button btnImproperGradeInfo;
        [SerializeField] private Color colorTextContentNormal;
        [SerializeField] private Color colorTextContentImproperGrade;
        
        private DoingChapterViewModel DoingChapterViewModel { get; set; }

        private void Awake()
        {
            AddListeners();
        }

        public void SetDoingChapterItem(DoingChapterViewModel doingChapterViewModel)
        {
            DoingChapterViewModel = doingChapterViewModel;
            textDoingChapterName.text = doingChapterViewModel.DoingChapterName;
            // Uses the improper-grade colour when the flag is set and the normal colour otherwise.
            // The same flag decides whether the tip button appears.
            textDoingChapterName.color = doingChapterViewModel.IsImproperGrade
                ? colorTextContentImproperGrade
                : colorTextContentNormal;
            
            btnImproperGradeInfo.gameObject.SetActive(doingChapterViewModel.IsImproperGrade);
        }

        private void AddListeners()
        {
            btnRemoveDoingChapter.onClick.AddListener(HandleRemoveDoingChapterClicked);
            btnImproperGradeInfo.onClick.AddListener(HandleButtonImproperGradeInfoClicked);
        }

        /// <summary>
        /// Has no effect beyond the command, which decides whether removal is allowed.
        /// </summary>
        private void HandleRemoveDoingChapterClicked()
        {
            DoingChapterViewModel.RemoveDoingChapterCommand.CheckExecute();
        }

        private void HandleButtonImproperGradeInfoClicked()
        {
            DoingChapterViewModel.ShowImproperGradeTipCommand.CheckExecute();
        }
    }
}
