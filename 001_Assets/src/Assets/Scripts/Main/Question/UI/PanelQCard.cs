/*
 * Shows the question card, an overview of all exam questions split into pages of fifteen items
 * that is opened from PanelExam. SetQuestions builds the pages and wires the buttons once. Show
 * sets up the back and submit buttons for exam or explanation mode, and Hide restores the exam
 * panel, web view and answer panel. Submitting needs a final confirmation, preceded by a
 * confirmation stating the unanswered count when questions remain. PanelExam then submits the
 * whole exam and the question panels close.
 */
using CSharpFunctionalExtensions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using I2.Loc;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using UnityEngine.Serialization;

public class PanelQCard : Singleton<PanelQCard> {
  /// <summary>
  /// Items per card page; a question's page is its position in the id list divided by this.
  /// </summary>
  const int QCardItemPerPage = 15;
  const string PageQCardPath = "Prefabs/AnswerQuestion/QCardPage";
  const string KeyFinalConfirm = "Question/Exam/ConfirmSubmitMessage";
  const string KeyConfirmParagraph = "Question/Exam/ConfirmParagraph";
  const string KeyReviewAnswers = "Question/Exam/Review";
  const string KeySubmitAnswers = "Question/Exam/ConfirmSubmit";
  const string KeySubmit = "Question/Exam/Submit";
  const string ReplaceCount = "{COUNT}";
  #region Private Fields
  List<int> _currentExamQuestionIds;
  bool _isExplanation;
  bool _isCurrentReading;
  /// <summary>
  /// Guards AddListeners, so repeated SetQuestions calls add each button handler only once.
  /// </summary>
  bool _listenersAdded;
  #endregion
  #region Inspector
  public SwipePage swipePage;
  public Button btnSubmit;
  public Button btnBack;
  public Button btnUpArrow;
  public Button btnDownArrow;
  [FormerlySerializedAs("qcardPages")]
  public List<QCardPage> qCardPages = new List<QCardPage>();
  #endregion

  #region Public Methods
  /// <summary>
  /// Rebuilds the pages for the given ids, and page i numbers its items from 15*i+1, so the third
  /// page starts at 31. The list is kept by reference for page lookups.
  /// </summary>
  public void SetQuestions(List<int> questionIds) {
    swipePage.Initialize();
    qCardPages.Clear();
    AddListeners();

    // ReSharper disable once UnusedVariable
    // ReSharper disable once RedundantToStringCallForValueType
    var qIdsForDebug = questionIds.Select(i => i.ToString(CultureInfo.InvariantCulture)).Aggregate((s1, s2) => s1 + ", " + s2);
    
    _currentExamQuestionIds = questionIds;
    var chunks = CommonUtil.SplitList(_currentExamQuestionIds, QCardItemPerPage);
    for (var i = 0; i < chunks.Count; ++i) {
      var pageObj = Instantiate(Singleton<ResourcesManager>.Instance.GetResources(PageQCardPath)) as GameObject;
      swipePage.AddPage(pageObj);
      if (pageObj == null) {
      } else {
        var qCardPage = pageObj.GetComponent<QCardPage>();
        qCardPages.Add(qCardPage);
        qCardPage.SetQuestions(chunks[i], QCardItemPerPage * i + 1);
      }
    }
  }
  public void DeselectAllIndicators() {
    foreach (var pageObj in qCardPages) {
      pageObj.qCardItems.ForEach(q => q.Unselect());
    }
  }

  public void SwitchToExplanation() {
    _isExplanation = true;
  }

  /// <summary>
  /// In explanation mode both back and submit are hidden. Otherwise the back button shows only
  /// while questions remain unanswered.
  /// </summary>
  public void Show(bool isCurrentReading = false) {
    _isCurrentReading = isCurrentReading;
    if (_isExplanation) {
      btnBack.gameObject.SetActive(false);
      btnSubmit.gameObject.SetActive(false);
    } else {
      if (Singleton<QuestionView>.Instance.panelExam.GetUnansweredCount() == 0) {
        btnBack.gameObject.SetActive(false);
        btnSubmit.gameObject.FindChild("Text").GetComponent<Text>().text = ScriptLocalization.Get(KeySubmit);
      } else {
        btnBack.gameObject.SetActive(true);
        btnSubmit.gameObject.FindChild("Text").GetComponent<Text>().text = ScriptLocalization.Get(KeySubmit);
      }
    }
    gameObject.SetActive(true);
  }

  /// <summary>
  /// Returns to the exam view, and restores the reading indicator panel only if Show was last
  /// called for a reading question.
  /// </summary>
  public void Hide() {
    Singleton<QuestionView>.Instance.panelExam.ShowIndicatorPanel();
    Singleton<QuestionView>.Instance.webviewObj.ShowWebView();
    Singleton<QuestionView>.Instance.panelExam.ShowAnswerPanel();
    if (_isCurrentReading) {
      Singleton<QuestionView>.Instance.panelReading.ShowIndicatorPanel();
    }
    gameObject.SetActive(false);
  }

  /// <summary>
  /// Expects qId to have an item on some page, since GetIndicatorById returns null otherwise.
  /// </summary>
  public void SelectAndMovetoIndicator(int qId) {
    var indicator = GetIndicatorById(qId);
    DeselectAllIndicators();
    indicator.Select();

    MoveToPageByExamQuestion(qId);
  }

  public void SetExamResults(ExamResult result) {
    qCardPages.ForEach(q => q.SetExamResults(result));
  }

  public void SetAnswered(int qId) {
    GetIndicatorById(qId).SetAnswered();
  }

  public void SetAllAnswered() {
    qCardPages.ForEach(q => q.SetAllAnswered());
  }
  void MoveToPageByExamQuestion(int qId) {
    // An id missing from the list gives IndexOf -1, which divides to page 0.
    var pageId = _currentExamQuestionIds.IndexOf(qId) / QCardItemPerPage;
    swipePage.MoveToPage(pageId);
  }

  QCardItem GetIndicatorById(int qId) {
    
    QCardItem indicator = null;
    foreach (var pageObj in qCardPages) {
      indicator = pageObj.GetItemById(qId);
      if (indicator != null) {
        return indicator;
      }
    }

    return indicator;
  }
  #endregion

  #region Utility
  #endregion

  void AddListeners() {
    if (_listenersAdded) {
      return;
    }
    _listenersAdded = true;
    // If questions remain unanswered, the count confirmation comes first and leads to the final
    // confirmation; otherwise the final confirmation opens directly.
    btnSubmit.onClick.AddListener(() => {
      var unansweredCount = Singleton<QuestionView>.Instance.panelExam.GetUnansweredCount();
      if (unansweredCount != 0) {
        ShowConfirm(unansweredCount);
      } else {
        ShowFinalConfirm();
      }
    });
    btnBack.onClick.AddListener(Hide);
    btnUpArrow.onClick.AddListener(() => {
      swipePage.MoveToPrevious();
    });
    btnDownArrow.onClick.AddListener(() => {
      swipePage.MoveToNext();
    });
  }

  /// <summary>
  /// Runs on final confirmation: submits without the timeout flag, then Hide restores the exam
  /// panels and HideQuestionPanels closes them again.
  /// </summary>
  void SubmitAnswers() {
    Singleton<QuestionView>.Instance.panelExam.SubmitExamQuestionAnswers(false);
    Hide();
    HideQuestionPanels();
  }

  static void HideQuestionPanels() {
    Singleton<QuestionView>.Instance.panelExam.Hide();
    Singleton<QuestionView>.Instance.panelAnswer.Hide();
  }

  void ShowConfirm(int count) {
    var paragraph = ScriptLocalization.Get(KeyConfirmParagraph);
    // The localized paragraph's {COUNT} placeholder becomes the unanswered count, such as 3.
    paragraph = paragraph.Replace(ReplaceCount, count.ToString());
    Singleton<ModalFactory>.Instance.ShowConfirm(
      Modal.ConfirmType.TrueFalse,
      paragraph,
      async () => {
        await UniTask.Delay(TimeSpan.FromSeconds(0.5));
        ShowFinalConfirm();
      }, null, ScriptLocalization.Get(KeySubmitAnswers), ScriptLocalization.Get(KeyReviewAnswers),
      TMPro.TextAlignmentOptions.Center, "#5ADB00", "#FF4D00");
  }

  void ShowFinalConfirm() {
    Singleton<ModalFactory>.Instance.ShowConfirm(
      Modal.ConfirmType.TrueFalse,
      ScriptLocalization.Get(KeyFinalConfirm),
      SubmitAnswers, null, ScriptLocalization.Get(KeySubmitAnswers), ScriptLocalization.Get(KeyReviewAnswers),
      TMPro.TextAlignmentOptions.Center, "#5ADB00", "#FF4D00");
  }
}
