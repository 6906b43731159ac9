/*
 * Drives a reading-comprehension question: one material (the article) plus its sub-questions,
 * shown as numbered indicators on swipeable pages of three. InitPanel or InitPanelPreQuiz resets
 * the pages and listeners, takes the first material and builds the indicators from its
 * readingSubQIds. An indicator click renders that sub-question into the shared web view and opens
 * the answer panel. Submitting an answer records it in the material's history and then moves to
 * the next unanswered pair, or back to the article with a submit button once none remain.
 * _currentQuestionPair is null while the article is shown, and most navigation branches on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;

public class PanelQuestionReading : MonoBehaviour
{
    /// <summary>
    /// Also used to find a pair's page: page = list index / 3.
    /// </summary>
    private const int IndicatorCountPerPage = 3;
    private const string PanelIndicatorPath = "Prefabs/AnswerQuestion/IndicatorPage";
    private const string LocaleBackToArticle = "Question/BackToArticle";
    private const string LocaleArticle = "Question/Article";
    private const float WaitForSubmitTime = 0.5f;
    /// <summary>
    /// Used only in exam mode to shift the indicator strip and back button down.
    /// </summary>
    private const float ExamReadingIndicatorOffset = -105f;
    private const ReadingSubQuestionPair NoQuestionPair = null;

    public GameObject panelReadingIndicator;
    public SwipePage indicatorSwipe;
    public Button btnBackToMaterial;
    public Button btnSubmit;
    public Button btnNextQuestion;
    public Image imgAnswerResult;
    public Sprite spriteGeneral;
    public Sprite spriteChosen;
    public Transform animationStartPosition;
    public Transform animationStayPosition;
    public Transform animationFinishPosition;
    public Question question;

    private readonly List<GameObject> _indicatorPanels = new List<GameObject>();

    private QuestionReading _questionReading;
    private List<QuestionMaterial> _materials;
    /// <summary>
    /// Matches the material's readingSubQIds. Indicator order, page placement and the next-question
    /// search all use indexes into this list.
    /// </summary>
    private List<ReadingSubQuestionPair> _currentQuestionPairs;
    private QuestionMaterial _currentMaterial;
    private WebViewObj _webviewObj;
    private AnswerView _panelAnswer;
    /// <summary>
    /// Null whenever the article is displayed. SelectMaterial and DeselectAllIndicators reset it.
    /// </summary>
    private ReadingSubQuestionPair _currentQuestionPair;

    /// <summary>
    /// Set by ShowForExplanation. It switches rendering to GenerateReadingHtml and hides the submit
    /// and next buttons.
    /// </summary>
    private bool _isExplanation;
    private bool _isExamReading;
    private bool _isMedia;
    private readonly bool _isButtonClickable = true;

    public event PanelAnswer.OnSubmitAnswers OnSubmitAnswersCallback;

    public void InitPanel(Question q, AnswerView answerView, PanelAnswer.OnSubmitAnswers onSubmitAnswer,
        bool isExam = false)
    {
        // The flag is stored before Initialize because SetReadingIndicatorPosition and the
        // web-view hand-off in ToMaterial read it.
        _isExamReading = isExam;
        Initialize();
        CheckAssert();
        question = q;
        _questionReading = Singleton<QuestionManager>.Instance.GetQuestionReading(q.q_info_id);
        _materials = _questionReading.GetMaterials();
        btnBackToMaterial.gameObject.SetActive(true);
        // Only the first material is used, and the list must not be empty here.
        _currentMaterial = _materials[0];

        // Existing history is kept, so re-entering a reading question keeps earlier answers.
        if (!_currentMaterial.HasAnswerHistory())
        {
            _currentMaterial.InitialHistory();
        }

        _panelAnswer = answerView;
        // Clearing before subscribing leaves exactly one subscriber, so repeated InitPanel calls
        // do not stack callbacks.
        OnSubmitAnswersCallback = null;
        OnSubmitAnswersCallback += onSubmitAnswer;
        SetReadingIndicatorPosition(_isExamReading);
        InitQuestions();
    }

    public void InitPanelPreQuiz(PreQuiz preQuiz, AnswerView answerView, PanelAnswer.OnSubmitAnswers onSubmitAnswer)
    {
        Initialize();
        CheckAssert();
        question = preQuiz;
        _questionReading = preQuiz.questionReading;

        // Unlike InitPanel, a reading with no materials is tolerated. The method returns before
        // buttons, callback or indicators are set up.
        _currentMaterial = _questionReading.GetMaterials().FirstOrDefault();

        if (_currentMaterial == null)
        {
            return;
        }

        // Called without the history check that InitPanel uses.
        _currentMaterial.InitialHistory();
        btnBackToMaterial.gameObject.SetActive(true);

        _panelAnswer = answerView;
        OnSubmitAnswersCallback = null;
        OnSubmitAnswersCallback += onSubmitAnswer;
        SetReadingIndicatorPosition(false);
        InitQuestions();
    }

    public void SetWebViewObject(WebViewObj webViewObj)
    {
        _webviewObj = webViewObj;
    }

    public void ShowForExplanation(bool isMedia)
    {
        _isExplanation = true;
        _isMedia = isMedia;

        // Media explanations hide the indicator strip and the article button, so only the article
        // view remains available.
        if (isMedia)
        {
            panelReadingIndicator.SetActive(false);
            btnBackToMaterial.gameObject.SetActive(false);
        }
        else
        {
            panelReadingIndicator.SetActive(true);
            btnBackToMaterial.gameObject.SetActive(true);
            SelectMaterial();
            indicatorSwipe.SetToFirstPage();
        }

        gameObject.SetActive(true);
    }

    public void Hide()
    {
        _webviewObj?.HideWebView();

        gameObject.SetActive(false);
    }

    public void ShowIndicatorPanel()
    {
        gameObject.SetActive(true);
    }

    public void HideIndicatorPanel()
    {
        gameObject.SetActive(false);
    }

    public void SetReadingIndicatorResult()
    {
        // GetIndicatorById is dereferenced without a null check, so every returned history needs
        // an indicator built by InitQuestions.
        List<ReadingHistory> histories = _currentMaterial.GetAnsweredReadingHistories();

        foreach (ReadingHistory history in histories)
        {
            ReadingIndicatorItem indicator = GetIndicatorById(history.qId, history.qType);
            indicator.SetIsCorrect(history.isCorrect, history.isAnswerOpen);
        }
    }

    public void ReplaceAnsweredReadingHistories(AttackResult attackResult)
    {
        // Each entry is read as a dictionary with the keys q_info_id, ques_type and correct. Only
        // isCorrect is overwritten on the stored history before it is written back.
        List<object> questions = attackResult.sub_questions;

        for (int i = 0; i < questions.Count; i++)
        {
            Dictionary<string, object> question = (Dictionary<string, object>)questions[i];
            int qInfoId = Convert.ToInt32(question["q_info_id"]);
            int type = (int)Question.QuestionTypeFromString(question["ques_type"].ToString());

            ReadingHistory history =
                _currentMaterial.GetReadingHistory(qInfoId, type);

            history.isCorrect = Convert.ToBoolean(question["correct"]);

            _currentMaterial.AddOrReplaceHistory(history);
        }
    }

    public async UniTask ToFirstView()
    {
        // In a text explanation the first sub-question opens directly, so its indicator is
        // selected and its page scrolled into view. An empty pair list falls back to the article.
        if (_isExplanation && !_isMedia)
        {
            ReadingSubQuestionPair firstQuestionPair = _currentQuestionPairs.FirstOrDefault();

            if (firstQuestionPair == null)
            {
                await ToMaterial(true);
            }
            else
            {
                GetIndicatorById(firstQuestionPair.qId, firstQuestionPair.qType).Select();
                MoveToPageByQuestionChoice(firstQuestionPair);
            }
        }
        else
        {
            await ToMaterial(true);
        }
    }

    public async UniTask ToMaterial(bool isFirst = false)
    {
        // The buttons are set before the early return below, so they update even when the article
        // is already shown. With no unanswered pair left, submit replaces next.
        if (!_isExplanation)
        {
            if (GetFirstUnansweredQuestion() == null)
            {
                HideNextButton();
                ShowSubmitButton();
            }
            else
            {
                HideSubmitButton();
                ShowNextButton();
            }
        }
        else
        {
            HideSubmitButton();
            HideNextButton();
        }

        // If the article is already current (pair null) and this is not the first display, nothing
        // is re-rendered or reloaded.
        if (_currentQuestionPair == null && !isFirst)
        {
            return;
        }

        SelectMaterial();

        if (_isExplanation)
        {
            Singleton<QuestionManager>.Instance.GenerateReadingHtml(question, _isMedia);
        }
        else
        {
            Singleton<QuestionManager>.Instance.RenderQuestion(question, true);
        }

        HideAnswerPanel();

        // QuestionView and, in exams, panelExam are pointed at this panel's web view before
        // loading, so their progress and later calls target the same view.
        Singleton<QuestionView>.Instance.SetWebViewObject(_webviewObj);

        if (_isExamReading)
        {
            Singleton<QuestionView>.Instance.panelExam.SetWebViewObject(_webviewObj);
        }

        _webviewObj.HideWebView();

        Singleton<QuestionView>.Instance.ShowWebViewLoadingProgress(_webviewObj);

        try
        {
            await _webviewObj.Load();
        }
        catch (Exception e)
        {
            // A failed load is reported for the parent question id, not the sub-question. The
            // loading modal is hidden in every case.
            Singleton<ErrorReportManager>.Instance.SubmitLoadQuestionErrorReport(question.id);
            QuestionView.ShowQuestionErrorTip(question.id, e);
        }
        finally
        {
            Singleton<ModalFactory>.Instance.HideLoadingModal();
        }
    }

    public void ReplaceReadingHistories()
    {
        // Add the replaced ReadingHistory objects (fetched from server) into the
        // current material object

        List<ReadingHistory> replacedHistories =
            Singleton<QuestionManager>.Instance.GetReadingHistoryByReadingId(_questionReading.id);

        // History is created first so AddOrReplaceHistories has a structure to merge into. A null
        // result from the server lookup is ignored.
        if (!_currentMaterial.HasAnswerHistory())
        {
            _currentMaterial.InitialHistory();
        }

        if (replacedHistories != null)
        {
            _currentMaterial.AddOrReplaceHistories(replacedHistories);
        }
    }

    private void Initialize()
    {
        CheckAssert();
        imgAnswerResult.transform.position = animationStartPosition.transform.position;
        // Pages and the tracked panels are cleared together so that GetIndicatorById never looks
        // at indicators from a previous question.
        indicatorSwipe.RemoveAllPages();
        indicatorSwipe.Initialize();
        _indicatorPanels.Clear();
        AddListeners();
    }

    private void SelectMaterial()
    {
        _currentQuestionPair = null;
        // Must come before the two lines below, because DeselectAllIndicators sets the back-button
        // label and sprite to the "back" state, and those lines override them with the "article"
        // state.
        DeselectAllIndicators();
        btnBackToMaterial.image.sprite = spriteChosen;
        btnBackToMaterial.GetComponentInChildren<Text>().text = ScriptLocalization.Get(LocaleArticle);
    }

    private void SubmitQuestionAnswers()
    {
        string[] answers = new[] { _currentMaterial.GenerateJsonAnswer() };

        if (Singleton<QuestionManager>.Instance.isDoingPreQuiz)
        {
            answers = _currentMaterial.GetPreQuizResults();
        }

        // Both the button path here and SubmitQuestionAnswersForExam use the same rule: one JSON
        // answer by default, replaced by the pre-quiz results during a pre-quiz.
        OnSubmitAnswersCallback?.Invoke(answers, false);
    }

    private async void FinishOrToNext()
    {
        ReadingSubQuestionPair pair = GetFirstUnansweredQuestion();

        if (pair == null)
        {
            // After the last answer the view returns to the article. The submit button appears
            // only after a further 0.5 s wait.
            await ToMaterial();
            await UniTask.Delay(TimeSpan.FromSeconds(WaitForSubmitTime));
            ShowSubmitButton();
        }
        else
        {
            GetIndicatorById(pair.qId, pair.qType).Select();
            MoveToPageByQuestionChoice(pair);
        }
    }

    private void InitQuestions()
    {
        _currentQuestionPairs = _currentMaterial.readingSubQIds;

        List<List<ReadingSubQuestionPair>> questionGroup =
            CommonUtil.SplitList(_currentQuestionPairs, IndicatorCountPerPage);

        for (int i = 0; i < questionGroup.Count; i++)
        {
            GameObject panelIndicator = (GameObject)Instantiate(Singleton<ResourcesManager>.Instance.GetResources(PanelIndicatorPath));
            indicatorSwipe.AddPage(panelIndicator);
            _indicatorPanels.Add(panelIndicator);
            ReadingIndicatorPage readingIndicatorPage = panelIndicator.GetComponent<ReadingIndicatorPage>();
            // The first number passed is 3*i+1, so page 0 gets 1, page 1 gets 4 and page 2 gets 7.
            readingIndicatorPage.InitPage(IndicatorCountPerPage * i + 1,
                SetOnIndicatorClick);

            for (int j = 0; j < questionGroup[i].Count; j++)
            {
                readingIndicatorPage.AddQuestion(questionGroup[i][j]);
            }

            readingIndicatorPage.GenerateIndicators();
        }

        // Indicator states are applied only after every page exists, because GetIndicatorById
        // searches all pages.
        SetReadingIndicatorsAnswered();
        indicatorSwipe.SetToFirstPage();
    }

    private void SetReadingIndicatorPosition(bool isExam)
    {
        RectTransform readingIndicatorRectTransform = panelReadingIndicator.GetComponent<RectTransform>();
        RectTransform btnBackToMaterialRectTransform = btnBackToMaterial.GetComponent<RectTransform>();

        // Bottom and top offsets get the same y, so the rect moves 105 units down from its anchors
        // in exams and returns to 0 otherwise, keeping its x offsets and height.
        readingIndicatorRectTransform.offsetMin = new Vector2(readingIndicatorRectTransform.offsetMin.x,
            isExam ? ExamReadingIndicatorOffset : 0);

        readingIndicatorRectTransform.offsetMax = new Vector2(readingIndicatorRectTransform.offsetMax.x,
            isExam ? ExamReadingIndicatorOffset : 0);

        btnBackToMaterialRectTransform.offsetMin = new Vector2(btnBackToMaterialRectTransform.offsetMin.x,
            isExam ? ExamReadingIndicatorOffset : 0);

        btnBackToMaterialRectTransform.offsetMax = new Vector2(btnBackToMaterialRectTransform.offsetMax.x,
            isExam ? ExamReadingIndicatorOffset : 0);
    }

    private void SetReadingIndicatorsAnswered()
    {
        List<ReadingHistory> historyOfMaterial = _currentMaterial.GetAnsweredReadingHistories();

        foreach (ReadingHistory readingHistory in historyOfMaterial)
        {
            if (readingHistory.isAnswered)
            {
                GetIndicatorById(readingHistory.qId, readingHistory.qType).SetIsAnswered();
            }
            else
            {
                GetIndicatorById(readingHistory.qId, readingHistory.qType).SetIsUnAnswered();
            }
        }
    }

    private ReadingSubQuestionPair GetFirstUnansweredQuestion()
    {
        // When the article is shown, the current pair is null and IndexOf gives -1, so any
        // unanswered pair in the list qualifies.
        int currentIndex = _currentQuestionPairs.IndexOf(_currentQuestionPair);

        List<ReadingSubQuestionPair> unansweredQuestions = _currentMaterial.GetUnansweredPairs();

        // Searches forward from the current pair first and wraps to the first unanswered pair if
        // none follows. With pairs A,B,C,D, current C and unanswered A,D, the result is D. With
        // only A unanswered, the result is A. The order follows GetUnansweredPairs.
        foreach (ReadingSubQuestionPair pair in unansweredQuestions)
        {
            if (_currentQuestionPairs.IndexOf(pair) > currentIndex)
            {
                return pair;
            }
        }

        if (unansweredQuestions.Count == 0)
        {
            return null;
        }

        return unansweredQuestions.FirstOrDefault();
    }

    private async void SetOnIndicatorClick(ReadingSubQuestionPair pair)
    {
        // Reference comparison: clicking the pair already on screen does nothing.
        if ((object)pair == (object)_currentQuestionPair)
        {
            return;
        }

        object questionObj = Singleton<QuestionManager>.Instance.GetSubQuestionByPair(pair);

        // passed is true only when the material reports every answer correct. It is handed to the
        // choice renderer, not the essay renderer.
        bool passed = _currentMaterial.GetAllReadingAnswersCorrect();

        switch (questionObj)
        {
            case QuestionChoice questionChoice:
                Singleton<QuestionManager>.Instance.RenderQuestionReadingChoice(questionChoice, _isExplanation, passed);
                break;
            case QuestionFillin questionFillin:
                Singleton<QuestionManager>.Instance.RenderQuestionReadingEssay(questionFillin, _isExplanation);
                break;
            // Any other question type leaves the current selection and view untouched.
            default:
                return;
        }

        HideAnswerPanel();
        DeselectAllIndicators();
        // Assigned after DeselectAllIndicators, which would otherwise reset it to null.
        _currentQuestionPair = pair;
        Singleton<ModalFactory>.Instance.ShowLoadingModal();

        _webviewObj.HideWebView();

        Singleton<QuestionView>.Instance.SetWebViewObject(_webviewObj);

        if (_isExamReading)
        {
            Singleton<QuestionView>.Instance.panelExam.SetWebViewObject(_webviewObj);
        }

        Singleton<QuestionView>.Instance.ShowWebViewLoadingProgress(_webviewObj);

        try
        {
            await _webviewObj.Load();

            // The answer panel opens only for unanswered sub-questions. Answered ones stay
            // read-only in the web view.
            if (!_currentMaterial.CheckQuestionAnsweredById(pair.qId))
            {
                AdjustAnswerPanel(pair.qId, pair.qType);
            }
        }
        catch (Exception e)
        {
            Singleton<ErrorReportManager>.Instance.SubmitLoadQuestionErrorReport(question.id);
            QuestionView.ShowQuestionErrorTip(question.id, e);
        }
        finally
        {
            Singleton<ModalFactory>.Instance.HideLoadingModal();
        }
    }

    private void SubmitQuestionChoiceAnswer(string[] answers, bool isTemp)
    {
        // DynaChoice answers are mapped through the cached option order for this qId before being
        // stored.
        if (_currentQuestionPair.qType == (int)Question.QuestionType.DynaChoice)
        {
            answers = Singleton<QuestionManager>
                .Instance.GetRearrangedAnswerFromCache(answers, _currentQuestionPair.qId);
        }

        try
        {
            ReadingIndicatorItem indicator = GetIndicatorById(_currentQuestionPair.qId, _currentQuestionPair.qType);
            // SetIsAnswered only swaps the sprite fields. The background changes at the next
            // Select or Deselect, which for a temporary answer is the Select just below.
            indicator.SetIsAnswered();

            // For Fillin question
            bool isFillIn = _currentQuestionPair.qType == (int)Question.QuestionType.Essay;

            // A temporary answer keeps the panel and web view open. A final answer closes both,
            // and SubmitQuestionAnswersForExam then moves on because it receives !isTemp.
            if (isTemp)
            {
                indicator.Select();
            }
            else
            {
                HideAnswerPanel();
                _webviewObj.HideWebView();
            }

            _currentMaterial.AddAnswerHistory(_currentQuestionPair.qId,
                _currentQuestionPair.qType, false, answers, isFillIn);

            SubmitQuestionAnswersForExam(!isTemp);
        }
        catch (Exception e)
        {
            Singleton<ModalFactory>.Instance.ShowTip(e.Message);
            Singleton<ErrorManager>.Instance.ReportExceptionError(e);
        }
    }

    private void SubmitQuestionAnswersForExam(bool isFinishOrToNext)
    {
        string[] answers = new[] { _currentMaterial.GenerateJsonAnswer() };

        if (Singleton<QuestionManager>.Instance.isDoingPreQuiz)
        {
            answers = _currentMaterial.GetPreQuizResults();
        }

        // Exam questions push the whole material's answers as temporary exam answers after every
        // sub-answer, final or not.
        if (Singleton<QuestionView>.Instance.GetCurrentQuestion().isExam)
        {
            Singleton<QuestionView>
                .Instance.panelExam.SubmitExamTempAnswers(answers);
        }

        if (isFinishOrToNext)
        {
            FinishOrToNext();
        }
    }

    private void SubmitPreQuizChoiceAnswer(string[] answers, bool isTemp)
    {
        if (_currentQuestionPair.qType == (int)Question.QuestionType.DynaChoice)
        {
            answers = Singleton<QuestionManager>
                .Instance.GetRearrangedAnswerFromCache(answers, _currentQuestionPair.qId);
        }

        // Correctness is worked out locally from the choice question, unlike the normal path,
        // which stores false.
        bool correct = Singleton<QuestionManager>.Instance.GetQuestionChoice(_currentQuestionPair.qId)
            .IsCorrect(answers);

        HideAnswerPanel();
        _webviewObj.HideWebView();

        // For PreQuiz color checker, it must call the SetIndicatorAnswered function to prevent
        // some weird bug
        GetIndicatorById(_currentQuestionPair.qId, (int)Question.QuestionType.DynaChoice).SetIsAnswered();

        // The indicator and the history are both keyed with DynaChoice, whatever the pair's own
        // type.
        _currentMaterial.AddAnswerHistory(_currentQuestionPair.qId,
            (int)Question.QuestionType.DynaChoice, correct, answers);

        FinishOrToNext();
    }

    private void AddListeners()
    {
        // Listeners are cleared first because Initialize runs on every InitPanel call. Without
        // this, each click would fire once per earlier initialisation.
        btnBackToMaterial.onClick.RemoveAllListeners();
        btnSubmit.onClick.RemoveAllListeners();
        btnNextQuestion.onClick.RemoveAllListeners();

        btnBackToMaterial.onClick.AddListener(() =>
        {
            // Ignored while the article is already shown.
            if (!_isButtonClickable || _currentQuestionPair == null)
            {
                return;
            }

            ToMaterial();
        });

        btnSubmit.onClick.AddListener(() =>
        {
            Hide();
            HideSubmitButton();
            SubmitQuestionAnswers();
        });

        btnNextQuestion.onClick.AddListener(() =>
        {
            HideNextButton();
            FinishOrToNext();
        });
    }

    private void AdjustAnswerPanel(int qId, int qType)
    {
        HideSubmitButton();
        HideNextButton();

        // The pair is matched by qId and qType. If nothing matches, the method returns with both
        // buttons already hidden.
        ReadingSubQuestionPair pair =
            _currentQuestionPairs.FirstOrDefault(c => c.qId == qId && c.qType == qType);

        if (pair == null)
        {
            return;
        }

        ReadingHistory history = _currentMaterial.GetReadingHistory(qId, qType);
        string[] temp = null;

        // The stored answers are copied, so the answer panel works on its own array and cannot
        // change the history's.
        if (history != null && history.answer != null)
        {
            temp = new string[history.answer.Length];
            history.answer.CopyTo(temp, 0);
        }

        // Pre-quiz reading always uses the choice panel with the stored answer order. The cached
        // reordering below is skipped.
        if (Singleton<QuestionManager>.Instance.isDoingPreQuiz)
        {
            QuestionChoice questionChoice =
                Singleton<QuestionManager>.Instance.GetQuestionChoice(pair.qId);

            _panelAnswer.InitAnswerPanelReadingChoice(questionChoice,
                SubmitPreQuizChoiceAnswer, temp);

            return;
        }

        if (temp != null)
        {
            temp = Singleton<QuestionManager>.Instance.GetCachedAnswerOrder(temp, pair.qId);
        }

        // Types other than DynaChoice and Essay get no answer panel.
        switch (pair.qType)
        {
            case (int)Question.QuestionType.DynaChoice:
                QuestionChoice questionChoice =
                    Singleton<QuestionManager>.Instance.GetQuestionChoice(pair.qId);

                _panelAnswer.InitAnswerPanelReadingChoice(questionChoice,
                    SubmitQuestionChoiceAnswer, temp);
                break;
            case (int)Question.QuestionType.Essay:
                QuestionFillin questionFillin =
                    Singleton<QuestionManager>.Instance.GetQuestionFillIn(pair.qId);

                _panelAnswer.InitAnswerPanelReadingEssay(questionFillin,
                    SubmitQuestionChoiceAnswer, temp);
                break;
        }
    }

    private void DeselectAllIndicators()
    {
        foreach (GameObject panel in _indicatorPanels)
        {
            panel.GetComponent<ReadingIndicatorPage>().DeselectIndicators();
        }

        _currentQuestionPair = null;
        btnBackToMaterial.GetComponentInChildren<Text>().text = ScriptLocalization.Get(LocaleBackToArticle);
        btnBackToMaterial.image.sprite = spriteGeneral;
    }

    private void MoveToPageByQuestionChoice(ReadingSubQuestionPair pair)
    {
        ReadingSubQuestionPair currentPair =
            _currentQuestionPairs.FirstOrDefault(p => p.qId == pair.qId && p.qType == pair.qType);

        if (currentPair == null)
        {
            return;
        }

        // Integer division gives the page: with three per page, list index 4 is on page 1 and
        // index 2 is on page 0.
        int pageIndex = _currentQuestionPairs.IndexOf(currentPair) / IndicatorCountPerPage;
        indicatorSwipe.MoveToPage(pageIndex);
    }

    private void ShowSubmitButton()
    {
        btnSubmit.gameObject.SetActive(true);
    }

    private void HideSubmitButton()
    {
        btnSubmit.gameObject.SetActive(false);
    }

    private void ShowNextButton()
    {
        btnNextQuestion.gameObject.SetActive(true);
    }

    private void HideNextButton()
    {
        btnNextQuestion.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns the first indicator matching both qId and qType across all pages, or null when none
    /// matches.
    /// </summary>
    private ReadingIndicatorItem GetIndicatorById(int qId, int qType)
    {
        ReadingIndicatorItem indicatorItem = null;

        foreach (GameObject indicatorPanel in _indicatorPanels)
        {
            indicatorItem = indicatorPanel.GetComponent<ReadingIndicatorPage>().GetIndicatorById(qId, qType);

            if (indicatorItem != null)
            {
                return indicatorItem;
            }
        }

        return indicatorItem;
    }

    private void HideAnswerPanel()
    {
        _panelAnswer.Hide(true);
    }

    private static void CheckAssert()
    {
    }
}
