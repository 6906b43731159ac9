/*
 * Runs an exam made of several questions. From the exam's id list it builds pages of numbered
 * indicators and a question card overview. Choosing an indicator calls ShowExamQuestion, which
 * ends timing for the previous question, fetches and renders the new one in the shared web view
 * and sets up the answer panel. Submitting an answer stores it in the QuestionExam record, marks
 * the indicator answered and moves to the next unanswered question or to the card. InitPanel must
 * run first, and SetWebViewObject before any question is shown. Explanation mode reuses the flow
 * without timing or answer panels.
 */
using CSharpFunctionalExtensions;
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using static Modal;

public class PanelExam : MonoBehaviour {
  #region Constants
  /// <summary>
  /// Indicators per swipe page; a question's page is its position in the id list divided by this,
  /// so position 7 lands on page 1.
  /// </summary>
  const int IndicatorCountPerPage = 6;
  const string PanelExamIndicatorPath = "Prefabs/AnswerQuestion/ExamIndicatorPage";
  const string LocaleConnUnstable = "Question/ConnectionUnstable";
  const string LocaleRetry = "Global/Retry";
  const string LocaleCancel = "Global/Cancel";
  /// <summary>
  /// Marks that no question is shown; ShowExamQuestion checks for it before ending timing for a
  /// previous question.
  /// </summary>
  const int NoQuestionId = -1;
  /// <summary>
  /// Seconds after a question is shown before the question card opens; UpdateTimes counts this down
  /// once per second.
  /// </summary>
  const int QCardBufferTime = 1;
  #endregion

  #region Inspector
  public GameObject questionNotFound;
  public SwipePage indicatorSwipe;
  public Button btnQCard;
  public Button btnSubmit;
  public Sprite spriteGeneral;
  [FormerlySerializedAs("panelQcard")]
  public PanelQCard panelQCard;
  /// <summary>
  /// True when the current question is a reading question; Hide and the indicator show and hide
  /// methods then also drive panelReading.
  /// </summary>
  public bool isCurrentReading;
  #endregion

  #region Private Field
  readonly List<GameObject> _indicatorPanels = new List<GameObject>();
  Question _question;
  QuestionExam _questionExam;
  List<int> _currentExamQuestionIds;
  int _currentQuestionId  = NoQuestionId;
  WebViewObj _webviewObj;
  AnswerView _panelAnswer;
  bool _isExplanation;
  bool _isMedia;
  int _qCardBufferTime = QCardBufferTime;

  public event PanelAnswer.OnSubmitAnswers OnSubmitAnswersCallback;
  #endregion

  #region Public Methods
  /// <summary>
  /// Resets the indicator pages and listeners and fetches the exam record for the question's info
  /// id. It resets that record's history and replaces any earlier submit callback with the given
  /// one, then builds the indicators and the card.
  /// </summary>
  public void InitPanel(Question question, AnswerView answerView, PanelAnswer.OnSubmitAnswers onSubmitAnswer) {
    Initialize();
    CheckAssert();
    _question = question;
    _questionExam = Singleton<QuestionManager>.Instance.GetQuestionExam(question.q_info_id);
    btnQCard.gameObject.SetActive(true);
    _questionExam.InitialHistory();
    _panelAnswer = answerView;
    // Clearing first stops repeated InitPanel calls from also invoking earlier submit handlers.
    OnSubmitAnswersCallback = null;
    OnSubmitAnswersCallback += onSubmitAnswer;
    InitQuestions();
  }
  public void SetWebViewObject(WebViewObj webviewObj) {
    _webviewObj = webviewObj;
  }

  /// <summary>
  /// Enters explanation mode; no method of this class sets _isExplanation back to false, so later
  /// questions skip timing and answer panels.
  /// </summary>
  public void ShowForExplanation(bool isMedia) {
    _isExplanation = true;
    _isMedia = isMedia;
    panelQCard.SwitchToExplanation();
    SelectMaterial();
    indicatorSwipe.SetToFirstPage();
    gameObject.SetActive(true);
  }

  public void Hide() {
    _currentQuestionId = NoQuestionId;
    _webviewObj?.HideWebView();
    if (isCurrentReading) {
      Singleton<QuestionView>.Instance.panelReading.Hide();
    }
    gameObject.SetActive(false);
  }

  public void ShowFirstExamQuestion() {
    // Assumes InitPanel built at least one page with at least one indicator.
    _indicatorPanels[0].GetComponent<ReadingIndicatorPage>().indicators[0].Select();
  }

  public void ShowIndicatorPanel() {
    gameObject.SetActive(true);
    if (isCurrentReading) {
      Singleton<QuestionView>.Instance.panelReading.ShowIndicatorPanel();
    }
  }

  public void HideIndicatorPanel() {
    gameObject.SetActive(false);
    if (isCurrentReading) {
      Singleton<QuestionView>.Instance.panelReading.HideIndicatorPanel();
    }
  }

  /// <summary>
  /// Stores the graded result in the exam record, then marks each question as correct, wrong or
  /// pending, both here and in the question card.
  /// </summary>
  public void SetExamIndicatorResult(ExamResult result) {
    _questionExam.UpdateExamResult(result);
    foreach (var q in result.questionResults) {
      GetExamIndicatorById(q.questionId).SetIsCorrect(q.isCorrect, q.isPending);
    }
    panelQCard.SetExamResults(result);
  }

  public void SelectAndMovetoIndicator(int qId) {
    GetExamIndicatorById(qId).Select();
    MoveToPageByExamQuestion(qId);
  }

  public int GetUnansweredCount() {
    return _questionExam.GetUnansweredCount();
  }

  public void SubmitExamQuestionAnswers(bool isTimeout) {
    // The whole exam goes out as one JSON string in a single-element array.
    string[] answers = { _questionExam.GenerateExamJsonAnswer(isTimeout) };
    OnSubmitAnswersCallback?.Invoke(answers, false);
  }

  public void ShowAnswerPanel() {
    Singleton<QuestionView>.Instance.panelAnswer.Show();
    if (!_isExplanation) {
      AdjustExamAnswerPanel(_currentQuestionId);
    }
  }

  /// <summary>
  /// Closes the card, web view, answer panel and this panel, then submits with isTimeout set to
  /// true.
  /// </summary>
  public void ForceSubmitExamAnswers() {
    panelQCard.Hide();
    _webviewObj.HideWebView();
    _panelAnswer.Hide(false);
    Hide();
    SubmitExamQuestionAnswers(true);
  }

  public void SubmitExamTempAnswers(string[] answers) {
    // Stores answers for the current question without moving on; dynamic-choice answers are first
    // mapped back through QuestionManager's cached arrangement for the question's info id.
    Question question = Singleton<QuestionManager>.Instance.GetQuestion(_currentQuestionId);
    if (question.ques_type_id == (int)Question.QuestionType.DynaChoice) {
      answers = Singleton<QuestionManager>.Instance.GetRearrangedAnswerFromCache(answers, question.q_info_id);
    }

    _questionExam.SubmitExamAnswer(_currentQuestionId, answers);
    
  }

  public void FinishOrToNext() {
    // A result of 0 means nothing is unanswered, so the question card opens for final submission
    // and the loading modal is closed here.
    int qId = GetFirstUnansweredExamQuestionId();
    if (qId == 0) {
      ShowQCard();
      Singleton<ModalFactory>.Instance.HideLoadingModal();
    } else {
      SelectAndMovetoIndicator(qId);
    }
  }

  public void SetCurrentExamQuestionIndicatorAnswered() {
    GetExamIndicatorById(_currentQuestionId).SetIsAnswered();
    panelQCard.SetAnswered(_currentQuestionId);
  }
  #endregion

  #region Utility
  void Initialize() {
    CheckAssert();
    indicatorSwipe.RemoveAllPages();
    indicatorSwipe.Initialize();
    _indicatorPanels.Clear();
    AddListeners();
  }

  void SelectMaterial() {
    _currentQuestionId = NoQuestionId;
    DeselectAllIndicators();
  }

  /// <summary>
  /// Loads question qId into the shared web view, and does nothing if qId is already shown. As
  /// async void it is not awaited by callers, so it handles its own errors.
  /// </summary>
  async void ShowExamQuestion(int qId) {
    if (qId == _currentQuestionId) {
      return;
    }
    Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.No);
    Singleton<QuestionView>.Instance.panelReading.Hide();
    HideAnswerPanel();
    DeselectAllIndicators();

    Singleton<QuestionView>.Instance.SetWebViewObject(_webviewObj);
    _webviewObj.HideWebView();
    
    try {
      // Ends timing for the question being left, but only outside explanation mode and only when a
      // question was shown.
      if (!_isExplanation && _currentQuestionId != NoQuestionId)
      {
        _questionExam.EndExamQuestion(_currentQuestionId);
      }
      
      var question = await Singleton<QuestionManager>.Instance.GetOrFetchQuestion(qId);

      // A null question marks the question as not found and offers a retry that calls this method
      // again after 0.3 s; _currentQuestionId keeps its previous value.
      if (question == null) {
        Singleton<ModalFactory>.Instance.HideLoadingModal();
        Singleton<ModalFactory>.Instance.ShowConfirm(
          Modal.ConfirmType.TrueFalse,
          ScriptLocalization.Get(LocaleConnUnstable),
          async () => {
            await UniTask.Delay(TimeSpan.FromSeconds(0.3f));
            ShowExamQuestion(qId);
          }, null, ScriptLocalization.Get(LocaleRetry), ScriptLocalization.Get(LocaleCancel),
          TMPro.TextAlignmentOptions.Center, "#5ADB00", "#FF4D00");
        questionNotFound.SetActive(true);
        return;
      }
      
      isCurrentReading = question.ques_type_id == (int)Question.QuestionType.Reading;
      questionNotFound.SetActive(false);
      _currentQuestionId = qId;
      
      if (!_isExplanation) {
        _questionExam.StartExamQuestion(_currentQuestionId);
      }

      // Restarts the question card delay; CancelInvoke stops any earlier countdown so that only
      // one UpdateTimes repeats, first after one second and then every second.
      ResetBufferTime();
      CancelInvoke();
      InvokeRepeating(nameof(UpdateTimes), 1, 1);

      // Reading questions are laid out by QuestionView, and the method returns without loading the
      // web view.
      if (isCurrentReading) {
        Singleton<QuestionView>.Instance.PrepareExamReadingUi(question, _isExplanation, _isMedia);
        Singleton<ModalFactory>.Instance.HideLoadingModal();
        return;
      }
      
      var isAnsweredCorrect = _questionExam.GetQuestionAnswerIsCorrect(question.id);
      
      Singleton<QuestionManager>
        .Instance
        .RenderQuestionExamReading(
          question,
          _isExplanation,
          isAnsweredCorrect,
          _isMedia);
      
      Singleton<QuestionView>.Instance.questionAreaBlock2.SetActive(false);
      Singleton<QuestionView>.Instance.explanationAreaBlock2.SetActive(false);
      Singleton<QuestionView>.Instance.ShowWebViewLoadingProgress(_webviewObj);
      await _webviewObj.Load();
      // Hides the answer panel again after the load, then rebuilds it for this question outside
      // explanation mode.
      HideAnswerPanel();

      if (!_isExplanation && !isCurrentReading) {
        AdjustExamAnswerPanel(qId);
      }
      
      Singleton<ModalFactory>.Instance.HideLoadingModal();
    } catch (Exception e) {
      // On any failure the current id is cleared, so choosing the same question reloads it; the
      // error is reported and a retry is offered.
      _currentQuestionId = NoQuestionId;
      questionNotFound.SetActive(true);
      Singleton<ModalFactory>.Instance.HideLoadingModal();
      Singleton<ModalFactory>.Instance.ShowConfirm(
        Modal.ConfirmType.TrueFalse,
        ScriptLocalization.Get(LocaleConnUnstable),
        async () => {
          await UniTask.Delay(TimeSpan.FromSeconds(0.3f));
          ShowExamQuestion(qId);
        }, null, ScriptLocalization.Get(LocaleRetry), ScriptLocalization.Get(LocaleCancel),
        TMPro.TextAlignmentOptions.Center, "#5ADB00", "#FF4D00");

      Singleton<ErrorManager>.Instance.ReportExceptionError(e);
    }
    
  }

  void ResetBufferTime() {
    _qCardBufferTime = QCardBufferTime;
  }

  void InitQuestions() {
    _currentExamQuestionIds = _questionExam.questionIds;
    AddExamIndicator();

    // The card is active only while its pages are built, then hidden until ShowQCard.
    panelQCard.gameObject.SetActive(true);
    panelQCard.SetQuestions(_currentExamQuestionIds);
    panelQCard.gameObject.SetActive(false);
  }

  void AddExamIndicator() {
    // Splits the ids into chunks of six, and each chunk gets its own page whose numbering starts
    // at 6*i+1, so the second page starts at 7.
    var chunks = CommonUtil.SplitList(_currentExamQuestionIds, IndicatorCountPerPage);
    for (var i = 0; i < chunks.Count; ++i) {
      var pageObj = (GameObject)Instantiate(Singleton<ResourcesManager>.Instance.GetResources(PanelExamIndicatorPath));
      indicatorSwipe.AddPage(pageObj);
      _indicatorPanels.Add(pageObj);
      var idicatorPage = pageObj.GetComponent<ReadingIndicatorPage>();
      idicatorPage.InitExamPage(IndicatorCountPerPage * i + 1, SetOnExamIndicatorClick);
      foreach (var question in chunks[i]) {
        idicatorPage.AddQuestion(question);
      }
      idicatorPage.GenerateIndicators();
    }
  }

  /// <summary>
  /// Returns the first unanswered id, in GetUnAnsweredIDs order, that sits after the current
  /// question in exam order, and otherwise the first unanswered id. Returns 0 when all are
  /// answered. For ids [10,20,30] with current 20: unanswered {10,30} gives 30, and unanswered {10}
  /// gives 10. With no current question IndexOf is -1, so any unanswered id qualifies.
  /// </summary>
  int GetFirstUnansweredExamQuestionId() {
    if (_questionExam.GetUnansweredCount() == 0) {
      return 0;
    }
    var sortedUnansweredIds = _questionExam.GetUnAnsweredIDs().ToArray();
    var currentQuestionOrder = _currentExamQuestionIds.IndexOf(_currentQuestionId);
    foreach (var uId in sortedUnansweredIds) {
      if (_currentExamQuestionIds.IndexOf(uId) > currentQuestionOrder) {
        return uId;
      }
    }
    return sortedUnansweredIds.FirstOrDefault();
  }
  #endregion

  #region Callback
  void SetOnExamIndicatorClick(int qId) {
    ShowExamQuestion(qId);
    panelQCard.SelectAndMovetoIndicator(qId);
  }

  /// <summary>
  /// Answer panel callback: hides the question UI, shows a loading modal, stores the answers, marks
  /// the indicator answered and moves on through FinishOrToNext.
  /// </summary>
  void SubmitExamQuestionAnswer(string[] answers, bool isTemp) {
    Question question = Singleton<QuestionManager>.Instance.GetQuestion(_currentQuestionId);
    if (question.ques_type_id == (int)Question.QuestionType.DynaChoice) {
      answers = Singleton<QuestionManager>.Instance.GetRearrangedAnswerFromCache(answers, question.q_info_id);
    }

    HideAnswerPanel();
    _webviewObj.HideWebView();
    Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.No);
    _questionExam.SubmitExamAnswer(_currentQuestionId, answers);
    
    SetCurrentExamQuestionIndicatorAnswered();
    FinishOrToNext();
  }
  #endregion

  void AddListeners() {
    // Removing existing listeners first stops repeated InitPanel calls from stacking handlers.
    btnSubmit.onClick.RemoveAllListeners();
    btnQCard.onClick.RemoveAllListeners();
    // Submits the whole exam without the timeout flag, then hides the submit button and this
    // panel.
    btnSubmit.onClick.AddListener(() => {
      SubmitExamQuestionAnswers(false);
      btnSubmit.gameObject.SetActive(false);
      Hide();
    });
    btnQCard.onClick.AddListener(() => {
      ShowQCard();
    });
  }

  /// <summary>
  /// Fetches the question again and passes the answer panel the question, this class's answer
  /// callback and any answers already stored for qId.
  /// </summary>
  async void AdjustExamAnswerPanel(int qId) {
    try {
      var question = await Singleton<QuestionManager>.Instance.GetOrFetchQuestion(qId);

      _panelAnswer.InitExamAnswerPanelReading(question, SubmitExamQuestionAnswer, _questionExam.GetExamQuestionAnswers(qId));
      
    } catch (Exception e) {
      Singleton<ErrorManager>.Instance.ReportExceptionError(e);
    }
  }

  #region Sub-Panel Control
  void DeselectAllIndicators() {
    foreach (var pageObj in _indicatorPanels) {
      pageObj.GetComponent<ReadingIndicatorPage>().DeselectIndicators();
    }
  }

  

  void MoveToPageByExamQuestion(int qId) {
    // IndexOf gives -1 for an unknown id, and -1/6 is 0 in integer division, so such ids move to
    // the first page.
    var pageId = _currentExamQuestionIds.IndexOf(qId) / IndicatorCountPerPage;
    indicatorSwipe.MoveToPage(pageId);
  }

  void UpdateTimes() {
    _qCardBufferTime--;
  }

  /// <summary>
  /// Does nothing until the buffer countdown reaches 0, which is at least about one second after a
  /// question is shown.
  /// </summary>
  void ShowQCard(bool isReading = false) {
    if (_qCardBufferTime > 0) {
      return;
    };
    
    HideIndicatorPanel();
    Singleton<QuestionView>.Instance.panelReading.Hide();
    _webviewObj.HideWebView();
    _panelAnswer.Hide(false);
    panelQCard.Show(isReading);
  }

  /// <summary>
  /// Searches the pages in order and returns null when no page holds the id.
  /// </summary>
  ReadingIndicatorItem GetExamIndicatorById(int qId) {
    
    ReadingIndicatorItem reading = null;
    foreach (var pageObj in _indicatorPanels) {
      reading = pageObj.GetComponent<ReadingIndicatorPage>().GetIndicatorById(qId);
      if (reading != null) {
        return reading;
      }
    }

    return reading;
  }

  void HideAnswerPanel() {
    _panelAnswer.Hide();
  }
  #endregion

  void CheckAssert() {
  }
}
