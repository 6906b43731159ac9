/*
 * Runs one question-answering screen from first render to result and explanation. At Start it
 * picks the question source in this order: tutorial, resumed fight, try-attack result, then
 * pre-quiz. It renders the question HTML from a local file into a webview, runs a one-second
 * countdown and sends answers to AttackManager or PreQuizManager. It then plays a correct or
 * incorrect animation, fills a result dashboard and loads the explanation for a third panel.
 * Shared state includes _currentQuestions, whose element 0 is the current question, _currentPanel,
 * the submit and times-up flags that stop the countdown, and webviewObj, which is rebuilt for each
 * page and handed to the reading or exam panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valderix;
using Valderix.AnalyticsEvents;
using Valderix.Exceptions;
using UniRx.Async;
using DG.Tweening;
using BestHTTP;
using I2.Loc;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class QuestionView : Singleton<QuestionView> {
	/// <summary>
	/// Panel ids stored in _currentPanel. OnApplicationPause reads them to decide whether the
	/// webview is resumed, and the back-to-result button and the submit paths set them.
	/// </summary>
	private const int PanelFighting = 0;
	private const int PanelResult = 1;
	private const int PanelExplanation = 2;

	/// <summary>
	/// Countdown value used in tutorial battles. CheckAndShowTutorialStep writes it into
	/// _remainSeconds, and TimesUp returns early while _isTutorial is set.
	/// </summary>
	private const int TutorialRemainSeconds = 1800;

	/// <summary>
	/// Compared with the "type" field of the pre-quiz submit response. On a match ContinuePreQuiz
	/// is offered; any other value leads to FinishPreQuiz.
	/// </summary>
	private const string CodePreQuiz = "PreQuiz";
	private const string BtnDamageInfoName = "BtnDamageInfo";

	/// <summary>
	/// Child name of the attack/damage group inside resultWithProps and resultNoProps.
	/// ShowResultDashBoard and ResetDamageObject look it up with FindChild.
	/// </summary>
	private const string CriticalDamageParent = "BtnAttack";

	private const string CriticalDamageObject = "ImageCriticalAttack";
	private const string SpriteWoodPath = "Images/AnswerQuestion/";
	/// <summary>
	/// Animator parameter hashes are computed once, so the SetTrigger and SetBool calls below pass
	/// ints instead of hashing strings on each call.
	/// </summary>
	private static readonly int Scale = Animator.StringToHash("Scale");
	private static readonly int StartCriticalEffect = Animator.StringToHash("StartCriticalEffect");
	private static readonly int IsTrigger = Animator.StringToHash("isTrigger");
	private static readonly int Default = Animator.StringToHash("Default");

    public Button btnQuitFighting;
    public Button btnResultExplanation;
    public Button btnMediaExplanation;
    public Button btnResultExit;
    public Button btnBackToResult;
    public Button btnErrorReport;
    public Text textTimeRemain;
    public GameObject panelFighting;
    public GameObject panelResult;
    public GameObject panelExplanation;
    public GameObject resultWithProps;
    public GameObject resultNoProps;
    public GameObject resultExam;
    public GameObject btnQuitObject;
    public GameObject examIndicatorBg;
    public GameObject examIndicatorResultBg;
    public GameObject questionAreaBlock1;
    public GameObject questionAreaBlock2;
    public GameObject explanationAreaBlock1;
    public GameObject explanationAreaBlock2;
    public Animator animatorResult;
    public Animator animatorFightingFadeOut;
    public Animator animatorResultPanel;
    public Image imgAniRightWood;
    public Image imgAniCorrectOrNot;
    public GameObject imgFightingMonster;
    public GameObject imgResultMonster;
    public AnswerView panelAnswer;
    public WebViewObj webviewObj;

	public GameObject questionBody;

	public GameObject explanationBody;

    public PanelQuestionReading panelReading;
    public PanelExam panelExam;
    public PanelErrorReport panelErrorReport;

	/// <summary>
	/// _startTime and _answerSeconds together let OnApplicationPause recompute the real time left
	/// after a pause. ShowQuestion resets both.
	/// </summary>
	private DateTime _startTime = DateTime.Now;

	/// <summary>
	/// Element 0 is treated as the current question everywhere. The list is null until ShowQuestion
	/// or ShowPreQuiz assigns it.
	/// </summary>
	private List<Question> _currentQuestions;
	private int _currentPanel;
	/// <summary>
	/// _remainSeconds drops by one on each countdown tick. _answerSeconds keeps the total granted
	/// at ShowQuestion and is used for the pause recalculation.
	/// </summary>
	private float _remainSeconds;
	private float _answerSeconds;

	/// <summary>
	/// _isTimesUp and _isSubmitting end the countdown through its TakeWhile. _isSubmitting also
	/// makes OnSubmitAnswers and OnSubmitPreQuizAnswers ignore repeated submits.
	/// </summary>
	private bool _isTimesUp;
	private bool _isSubmitting;
	/// <summary>
	/// FightingFinish sets these around the explanation fetch. ShowExplanation refuses to run while
	/// the fetch is pending or before it has completed once.
	/// </summary>
	private bool _isFetchingExplanation;
	private bool _isExplanationLoaded;
	private bool _isTutorial;
	/// <summary>
	/// Stops PlayResultAnimation from starting a second result animation. PlaySubmitAnimation
	/// clears it once the dashboard is shown.
	/// </summary>
	private bool _isPlayingResultAnimation;
	/// <summary>
	/// Set by ShowResultDashBoard so the back-to-result button can re-trigger their animations.
	/// ResetDamageObject clears both.
	/// </summary>
	private GameObject _criticalAttackObj;
	private GameObject _btnAttackObj;
	/// <summary>
	/// Configured with a target object, and optionally a purpose, before LoadQuestionFromLocal or
	/// ShowExamExplanation sets the URL and builds webviewObj from it.
	/// </summary>
	private WebviewBuilder _webviewBuilder;

	/// <summary>
	/// Filled by SubmitExamAnswers from the server response and read by ShowExamDashBoard.
	/// </summary>
	private ExamResult _examResult;

	/// <summary>
	/// The loading modal shown here stays up until LoadQuestionFromLocal hides it in its finally
	/// block. BindEvent runs before PrepareShowQuestion so the buttons are wired before any panel
	/// becomes visible.
	/// </summary>
	private void Start() {
		Singleton<ModalFactory>.Instance.ShowLoadingModal();
		Singleton<QuestionManager>.Instance.ResetRandomSelectionSeed();
		BindEvent();
		PrepareShowQuestion();
		Singleton<AudioController>.Instance.PlayFightingBgMusic();
	}

	/// <summary>
	/// The webview is paused when the app pauses. On resume, whether it comes back depends on the
	/// tutorial state and the current panel.
	/// </summary>
	private void OnApplicationPause(bool pauseStatus) {
		if(webviewObj == null) return;
		if(pauseStatus) {
			webviewObj.Pause();
		} else {
			// During the tutorial the webview is resumed without checking time, since TimesUp
			// ignores the tutorial anyway.
			if(Singleton<TutorialManager>.Instance.IsDoingTutorial()) {
				webviewObj.Resume();
			} else if(_currentPanel == PanelFighting) {
				// panelAnswer 為空, 或者這一頁手動關閉過答題畫面與WebView(e.g. 點擊題目回報), 則需等待手動開啟才會重新顯示
				if((panelAnswer != null && !panelAnswer.IsOnResumeShowWebview()) || Singleton<FunctionTipManager>.Instance.IsShowingFunctionTip()) return;
				
				// Wall-clock time since ShowQuestion is subtracted from the granted total. For
				// example, with _answerSeconds 600 and 650 seconds elapsed, _remainSeconds becomes
				// -50.
				_remainSeconds = _answerSeconds - (float) (DateTime.Now - _startTime).TotalSeconds;
				// Pre-quiz answering has no time limit here, so only a non-pre-quiz question with
				// negative time left goes to TimesUp instead of reshowing the webview.
				if(!Singleton<QuestionManager>.Instance.isDoingPreQuiz && _remainSeconds < 0) {
					TimesUp();
					return;
				}
				webviewObj.Resume();
			} else if(_currentPanel == PanelExplanation) {
					webviewObj.Resume();
			}
		}
	}

	/// <summary>
	/// Set WebViewObject
	/// </summary>
	/// <param name="webViewObj">WebView Object</param>
	public void SetWebViewObject(WebViewObj webViewObj) {
		webviewObj = webViewObj;
	}

	/// <summary>
	/// Set if question is visible
	/// </summary>
	/// <param name="isVisible">True if question is visible</param>
	public void SetQuestionVisible(bool isVisible) {
		// Calls made before any webview has been built are ignored.
		if(webviewObj == null) return;
		if(isVisible) {
			webviewObj.ShowWebView();
		}
		else{
			webviewObj.HideWebView();
		}
	}

	/// <summary>
	/// Get the current question
	/// </summary>
	/// <returns>Current question</returns>
	public Question GetCurrentQuestion() {
		// Returns null when the list is empty. Callers such as IsCurrentQuestionReading and
		// OnClickExplanation dereference the result directly.
		return _currentQuestions.FirstOrDefault();
	}

	/// <summary>
	/// Whether the current question is a kind of reading
	/// </summary>
	/// <returns>True if is reading</returns>
	public bool IsCurrentQuestionReading() {
		return GetCurrentQuestion().ques_type_id == (int)Question.QuestionType.Reading;
	}

	/// <summary>
	/// Show the web view loading progress
	/// </summary>
	/// <param name="webViewObj">WebViewObject instance</param>
	public async void ShowWebViewLoadingProgress(WebViewObj webViewObj) {
		// Polls once per frame while the page loads and feeds Progress divided by 100 to the
		// modal, so a Progress of 45 shows as 0.45. The do-while shows the bar at least once even
		// if loading already ended.
		do {
			Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.No, "", ModalFactory.HasProgress.Yes, webViewObj.Progress / 100f);
			await Observable.NextFrame();
		} while(webViewObj.IsLoading);
		// Shows a full bar for one frame before hiding, so the modal visibly reaches 100%.
		Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.No, "", ModalFactory.HasProgress.Yes, 1f);
		await Observable.NextFrame();
		Singleton<ModalFactory>.Instance.HideLoadingModal();
	}

	/// <summary>
	/// Sets up a reading question inside an exam. It passes OnSubmitExamReadingAnswers as the
	/// submit callback along with a true flag. On the explanation path it replaces the reading
	/// histories and shows the result indicators before the first view is awaited.
	/// </summary>
	public async void PrepareExamReadingUi(Question question, bool isExplanation, bool isMedia) {
		questionAreaBlock2.SetActive(true);
		// For a media explanation, explanationAreaBlock2 stays hidden.
		explanationAreaBlock2.SetActive(!isMedia);
		panelReading.gameObject.SetActive(true);
		panelReading.SetWebViewObject(webviewObj);
		panelReading.InitPanel(question, panelAnswer, OnSubmitExamReadingAnswers, true);

		if(isExplanation) {
			panelReading.ReplaceReadingHistories();
			panelReading.SetReadingIndicatorResult();
			panelReading.ShowForExplanation(isMedia);
		}
		
		await panelReading.ToFirstView();
	}

	private void BindEvent() {
		// The quit button logs the give-up event before GiveUp hides the webview and calls the
		// server.
		btnQuitFighting.onClick.AddListener(() => {
			Singleton<AnalyticsManager>.Instance.Log(AnswerQuestionEvents.AnswerGiveUp());
			GiveUp();
		});
		btnResultExplanation.onClick.AddListener(() => { OnClickExplanation(false); });
		btnMediaExplanation.onClick.AddListener(() => { OnClickExplanation(true); });
		btnResultExit.onClick.AddListener(ExitResultToMap);
		// Returning from the explanation reactivates the result panel and re-triggers the scale
		// and critical animations on any objects ShowResultDashBoard recorded. It then hides the
		// explanation panel and webview and hides the exam or reading panel according to the
		// question type.
		btnBackToResult.onClick.AddListener(() => {
			panelResult.SetActive(true);
			if(_btnAttackObj != null) {
				_btnAttackObj.GetComponent<Animator>().SetTrigger(Scale);
			}
			if(_criticalAttackObj != null) {
				_criticalAttackObj.GetComponent<Animator>().SetTrigger(StartCriticalEffect);
			}
			animatorResultPanel.SetBool(IsTrigger, false);
			panelExplanation.SetActive(false);
			webviewObj.HideWebView();
			_currentPanel = PanelResult;
			switch (_currentQuestions[0].ques_type_id) {
				case -99999:
					panelExam.Hide();
					break;
				case (int)Question.QuestionType.Reading:
					panelReading.Hide();
					break;
			}
		});
		// The webview is hidden while the report panel is open. The panel receives whether the
		// webview was showing, and calls ShowWebView when it is hidden.
		btnErrorReport.onClick.AddListener(() => {
			panelErrorReport.SetOnReportHide(webviewObj.ShowWebView);
			panelErrorReport.Show(webviewObj.IsShowing);
			webviewObj.HideWebView();
		});
		// The damage-info button in both result variants opens the same damage detail tip.
		resultWithProps.FindChild(BtnDamageInfoName).GetComponent<Button>().onClick.AddListener(ShowDamageDetail);
		resultNoProps.FindChild(BtnDamageInfoName).GetComponent<Button>().onClick.AddListener(ShowDamageDetail);
	}

	/// <summary>
	/// Prepare the attack try, resume, prequiz UI
	/// </summary>
	private void PrepareShowQuestion() {
		// Resets every panel and block to hidden except the fighting panel. The countdown text
		// stays hidden until StartUpdateRemainSeconds.
		panelFighting.SetActive(true);
		panelResult.SetActive(false);
		panelExplanation.SetActive(false);
		questionAreaBlock1.SetActive(false);
		questionAreaBlock2.SetActive(false);
		explanationAreaBlock1.SetActive(false);
		explanationAreaBlock2.SetActive(false);
		textTimeRemain.gameObject.SetActive(false);

		var attackTryResult = Singleton<AttackManager>.Instance.GetTryAttackResult();
		// Purpose(true) is used when there is no try-attack result or its battle type is not
		// Tutorial.
		var isPurposedWebview = attackTryResult == null || attackTryResult.BattleType != (int)TryAttackResult.AttackBattleType.Tutorial;
		_webviewBuilder =
			new WebviewBuilder()
				.TargetObject(questionBody)
				.Purpose(isPurposedWebview); 

		// Sources are checked in priority order: tutorial, then resume, then try-attack, then
		// pre-quiz. The first that applies returns; if none applies, nothing further is started.
		if(Singleton<TutorialManager>.Instance.IsDoingTutorial()) {
			ShowFromTryAttackResult();
			return;
		}
		// A resume is taken either when the manager reports it or when resume data is stored.
		if (Singleton<AttackManager>.Instance.IsResumeFight() || Singleton<AttackManager>.Instance.GetResumeFight() != null) {
			ShowFromResumeFight();
			return;
		} 
		if (Singleton<AttackManager>.Instance.GetTryAttackResult() != null) {
			ShowFromTryAttackResult();
			return;
		} 
		if(Singleton<QuestionManager>.Instance.isDoingPreQuiz) {
			ShowPreQuiz();
		}
	}

	/// <summary>
	/// Exit the question view and back to map
	/// </summary>
	private void ExitResultToMap() {
		// Clears the damage references and saved questions before leaving, so the next question
		// starts without leftover result state.
		Singleton<AudioController>.Instance.UnMuteBgm();
		ResetDamageObject();
		Singleton<QuestionManager>.Instance.ClearSavedQuestions();
		Singleton<ScenesController>.Instance.BackToPreviousScreen();
		Singleton<MapMenu>.Instance.ShowBtnBack();
	}

	private void OnClickExplanation(bool isMedia) {
		Singleton<AnalyticsManager>.Instance.Log(AnswerQuestionEvents.ClickExplanation());

		// Exam questions go through the exam panel without checking the explanation flags. Other
		// questions go through the fetched and saved explanation.
		if(GetCurrentQuestion().isExam) ShowExamExplanation(isMedia);
		else ShowExplanation(isMedia);
	}

	private async void ShowExplanation(bool isMedia) {
		// A tap while FightingFinish is still awaiting the explanation does nothing.
		if(_isFetchingExplanation || !_isExplanationLoaded) return;
		var submitResult = Singleton<AttackManager>.Instance.GetAttackResult();
		// Runs before the webview loads QExplanationTmpHtmlPath and receives the submit result's
		// correctness and the media flag.
		Singleton<QuestionManager>.Instance.ShowSavedExplanation(submitResult.correct, isMedia);
		
		// A fresh builder targets explanationBody. Because Purpose is not called, it does not
		// carry the setting used for the question page.
		_webviewBuilder = 
			new WebviewBuilder()
			.TargetObject(explanationBody);
		
		PrepareExplanationUi(isMedia);

		// A load failure here is reported with the question id and shown as a tip. Unlike
		// FetchQuestionData, it does not call Cancel.
		try {
			await LoadQuestionFromLocal(PreferenceManager.QExplanationTmpHtmlPath);
		} catch(Exception exception) {
			Singleton<ErrorReportManager>.Instance.SubmitLoadQuestionErrorReport(_currentQuestions[0].id);
			ShowQuestionErrorTip(_currentQuestions[0].id, exception);
		}
	}

	/// <summary>
	/// Builds the webview directly instead of through LoadQuestionFromLocal, so no progress modal
	/// is shown. panelExam then drives navigation from the first exam question.
	/// </summary>
	private void ShowExamExplanation(bool isMedia) {
		_webviewBuilder = 
			new WebviewBuilder()
			.TargetObject(explanationBody)
			;

		PrepareExamExplanationUi(isMedia);

		var webUrl = UrlUtil.GetLocalFileUrl(PreferenceManager.QExplanationTmpHtmlPath);

		_webviewBuilder.Url(webUrl);
		webviewObj = _webviewBuilder.Build();
		panelExam.SetWebViewObject(webviewObj);
		QuestionRenderer.PrepareWebAssets();
		panelExam.ShowFirstExamQuestion();
	}

	private void PrepareExplanationUi(bool isMedia) {
		// Throws when there are no current questions, before any panel is switched.
		if(_currentQuestions == null || _currentQuestions.Count <= 0) throw new Exception("currentQuestion count is null");
		if(_currentQuestions[0].ques_type_id == (int)Question.QuestionType.Reading) {
			explanationAreaBlock2.SetActive(!isMedia);
			panelReading.ShowForExplanation(isMedia);
		}
		panelFighting.SetActive(false);
		panelResult.SetActive(false);
		panelExplanation.SetActive(true);

		_currentPanel = PanelExplanation;
	}

	private void PrepareExamExplanationUi(bool isMedia) {
		panelExam.ShowForExplanation(isMedia);

		panelFighting.SetActive(false);
		panelResult.SetActive(false);
		panelExplanation.SetActive(true);

		_currentPanel = PanelExplanation;
	}

	/// <summary>
	/// Order matters: the server give-up completes before saved questions are cleared and the scene
	/// goes back. The loading modal is hidden only after the scene change. On any failure
	/// HandleSubmitException shows a tip whose button returns to the map.
	/// </summary>
	private async void GiveUp() {
		Singleton<AudioController>.Instance.UnMuteBgm();
		webviewObj?.HideWebView();

		Singleton<ModalFactory>.Instance.ShowLoadingModal();
		try {
			await Singleton<AttackManager>.Instance.DoGiveUp();
			Singleton<QuestionManager>.Instance.ClearSavedQuestions();
			await Singleton<ScenesController>.Instance.BackToPreviousScreenAsync();
			Singleton<ModalFactory>.Instance.HideLoadingModal();
			Singleton<MapMenu>.Instance.ShowBtnBack();
		} catch(Exception exception) {
			Singleton<AnalyticsManager>.Instance.Log(AnswerQuestionEvents.GiveUpException(exception.Message));
			HandleSubmitException();
		}
	}

	/// <summary>
	/// Clean data, scene back to previous screen
	/// </summary>
	private async void Cancel() {
	    webviewObj.HideWebView();

		try {
			await Singleton<AttackManager>.Instance.DoGiveUp();
			Singleton<ScenesController>.Instance.BackToPreviousScreen();
		}catch(Exception e) {
			HandleSubmitException();
		}
	}

	/// <summary>
	/// Show the question detail by attack try result
	/// </summary>
	private void ShowFromTryAttackResult() {
		var attackTryResult = Singleton<AttackManager>.Instance.GetTryAttackResult();
		// Nothing is shown when there is no try-attack result or its Result is not Success.
		if(attackTryResult == null) return;
		// Receive question
		if(attackTryResult.Result == (int)TryAttackResult.AttackResult.Success) {
			ShowQuestion(attackTryResult.AttackQuestions, attackTryResult.RemainSeconds, attackTryResult.IsAttackMonster);
		}
	}

	/// <summary>
	/// Show the resume fight question detail
	/// </summary>
	private void ShowFromResumeFight() {
		// Logs the resume event and then starts the question with the resumed remaining time,
		// which continues the server-side countdown.
		var resumeFight = Singleton<AttackManager>.Instance.GetResumeFight();
		if(resumeFight == null) return;
		Singleton<AnalyticsManager>.Instance.Log(AnswerQuestionEvents.AnswerResume());
		ShowQuestion(resumeFight.AttackQuestions, resumeFight.RemainSeconds, resumeFight.IsAttackMonster);
	}

	/// <summary>
	/// Show the cached prequiz question
	/// </summary>
	private void ShowPreQuiz() {
		// Wraps the single pre-quiz question in a list so GetCurrentQuestion and the index-0 reads
		// work for pre-quiz too.
		_currentQuestions = new List<Question> { Singleton<QuestionManager>.Instance.GetPreQuiz() };
		PreparePreQuizUi();
	}

	/// <summary>
	/// Show a question detail.
	/// </summary>
	/// <param name="questions">Current receiving questions</param>
	/// <param name="remainSecond">A total amount of time remain seconds</param>
	/// <param name="isAttackMonster">Whether it attack monster</param>
	private void ShowQuestion(List<Question> questions, float remainSecond, bool isAttackMonster) {
		// Captures the granted time in both fields and resets _startTime, so any later pause
		// recalculation is measured from this moment. Monster images are shown only for attacks on
		// a monster.
		_currentQuestions = questions;
		_remainSeconds = remainSecond;
		_answerSeconds = _remainSeconds;
		_startTime = DateTime.Now;
		imgFightingMonster.SetActive(isAttackMonster);
		imgResultMonster.SetActive(isAttackMonster);
		PrepareUi();
	}

	/// <summary>
	/// The pre-quiz path loads and sets up the answer panel but starts no countdown and no tutorial
	/// step.
	/// </summary>
	private async void PreparePreQuizUi() {
		await FetchPreQuizData();
		AdjustPreQuizAnswerPanel();
	}

	/// <summary>
	/// Order matters. The question is loaded before the answer panel is set up, and the tutorial
	/// step may replace _remainSeconds before the countdown starts. The countdown waits 0.5 seconds
	/// and then until any function tip is closed.
	/// </summary>
	private async void PrepareUi() {
		Singleton<MapMenu>.Instance.HideBtnBack();
		await FetchQuestionData();
		AdjustAnswerPanel();
		CheckAndShowTutorialStep();

		await UniTask.Delay(TimeSpan.FromSeconds(0.5f));

		await CheckAndShowFunctionTips();
		StartUpdateRemainSeconds();
	}

	/// <summary>
	/// Let remain seconds minus ones, if because of answering, remain seconds zero times up.
	/// </summary>
	private void UpdateRemainSeconds() {
		// Called once per countdown tick. With 3725 seconds left it becomes 3724, shown as
		// "01:02:04".
		--_remainSeconds;
		var timeSpan = TimeSpan.FromSeconds(_remainSeconds);
		textTimeRemain.text = $"{timeSpan.Hours:D2}:{timeSpan.Minutes:D2}:{timeSpan.Seconds:D2}";
		// Reaching zero or below ends the question through TimesUp.
		if(_remainSeconds <= 0) {
			TimesUp();
		}
	}

	/// <summary>
	/// Throw a tip and call callback
	/// </summary>
	/// <param name="isTimeout">True if it is timeout</param>
	private static void HandleSubmitException(bool isTimeout = false) {
		// On a timeout the tip gets no callback and only closes. Otherwise its button shows the
		// map back button and returns to the previous screen. The map is refreshed in both cases.
		UnityAction buttonCallbackAction = null;
		if(!isTimeout) {
			buttonCallbackAction = () => {
				Singleton<MapMenu>.Instance.ShowBtnBack();
				Singleton<ScenesController>.Instance.BackToPreviousScreen();
			};
		}
		Singleton<ModalFactory>.Instance.HideLoadingModal();
		Singleton<ModalFactory>.Instance.ShowTip(ScriptLocalization.Get("Room/Hint/SubmitTimeout"), buttonCallbackAction);
		Singleton<MapManager>.Instance.RefreshMap();
	}

	/// <summary>
	/// Start to update remain seconds asynchronously.
	/// </summary>
	private void StartUpdateRemainSeconds() {
		// Shows the starting time immediately rather than waiting for the first tick.
		if(textTimeRemain.gameObject == null) throw new Exception("textTimeRemain.gameObject is null");
		textTimeRemain.gameObject.SetActive(true);
		TimeSpan timeSpan = TimeSpan.FromSeconds(_remainSeconds);
		textTimeRemain.text = $"{timeSpan.Hours:D2}:{timeSpan.Minutes:D2}:{timeSpan.Seconds:D2}";

		// TakeWhile checks both flags on every tick, so once a submit or times-up sets them,
		// UpdateRemainSeconds no longer runs. AddTo ties the subscription to this component.
		Observable.Interval(TimeSpan.FromSeconds(1f))
			.TakeWhile(s => !_isTimesUp && !_isSubmitting)
			.RepeatUntilDestroy(textTimeRemain)
			.Subscribe(s => UpdateRemainSeconds())
			.AddTo(this);
	}

	/// <summary>
	/// Fetch the question detail data and handle exception when fetch is wrong
	/// </summary>
	/// <returns></returns>
	private async UniTask FetchQuestionData() {
		// With no current questions there is nothing to render.
		if(_currentQuestions == null) return;
        
		// Type -99999 is set up through the exam panel and Reading through the reading panel. This
		// happens before rendering, because LoadQuestionFromLocal hands the new webview to those
		// panels.
		switch(_currentQuestions[0].ques_type_id) {
			case -99999:
				PrepareExamUi(_currentQuestions);
				break;
			case (int)Question.QuestionType.Reading:
				PrepareReadingUi(_currentQuestions);
				break;
		}

		try {
			Singleton<QuestionManager>.Instance.RenderQuestion(_currentQuestions[0]);
			await LoadQuestionFromLocal(PreferenceManager.QuestionTmpHtmlPath);
			// For the -99999 type the first exam question is shown only after the page has loaded.
			if(_currentQuestions[0].ques_type_id == -99999)
				panelExam.ShowFirstExamQuestion();
		} catch(Exception exception) {
			// On failure the attack is abandoned on the server, then the error is reported and
			// shown with the question id.
			Cancel();

			Singleton<ErrorReportManager>.Instance.SubmitLoadQuestionErrorReport(_currentQuestions[0].id);
			ShowQuestionErrorTip(_currentQuestions[0].id, exception);
		}
	}

	/// <summary>
	/// The quit buttons are hidden, so a pre-quiz cannot be given up from this screen.
	/// </summary>
	private async UniTask FetchPreQuizData() {
		btnQuitFighting.gameObject.SetActive(false);
		btnQuitObject.SetActive(false);

		var question = Singleton<QuestionManager>.Instance.GetPreQuiz();
		PreparePreQuizUi(question);
		try {
			Singleton<QuestionManager>.Instance.RenderQuestion(question);
			await LoadQuestionFromLocal(PreferenceManager.QuestionTmpHtmlPath);
		} catch(Exception exception) {
			Cancel();
			Singleton<ErrorReportManager>.Instance.SubmitLoadQuestionErrorReport(question.id);
			ShowQuestionErrorTip(question.id, exception);
		}
	}

	/// <summary>
	/// Show a tip when display question error
	/// </summary>
	/// <param name="qid">Question qid</param>
	/// <param name="exception">Exception</param>
	public static void ShowQuestionErrorTip(int qid, Exception exception) {
		// Fills the {qid} and {message} placeholders of the localized template, for example qid 42
		// and the exception's message.
		var tip = ScriptLocalization.Get("Question/ErrorMsg/LoadError");
		tip = tip.Replace("{qid}", qid.ToString());
		tip = tip.Replace("{message}", exception.Message);
		Singleton<ModalFactory>.Instance.ShowTip(tip);
	}

	/// <summary>
	/// Reading questions are set up with OnSubmitAnswers as their submit callback, the same route
	/// as ordinary questions.
	/// </summary>
	private void PrepareReadingUi(IEnumerable<Question> questions) {
		questionAreaBlock2.SetActive(true);
		explanationAreaBlock2.SetActive(true);
		panelReading.gameObject.SetActive(true);
		panelReading.InitPanel(questions.FirstOrDefault(), panelAnswer, OnSubmitAnswers);
	}

	/// <summary>
	/// Exams show their indicator backgrounds and hide the quit and error-report buttons. Answers
	/// still go through OnSubmitAnswers, which sends them to SubmitExamAnswers.
	/// </summary>
	private void PrepareExamUi(IEnumerable<Question> questions) {
		panelExam.gameObject.SetActive(true);
		examIndicatorBg.SetActive(true);
		examIndicatorResultBg.SetActive(true);
		questionAreaBlock1.SetActive(true);
		explanationAreaBlock1.SetActive(true);
		btnQuitFighting.gameObject.SetActive(false);
		btnQuitObject.SetActive(false);
		btnErrorReport.gameObject.SetActive(false);

		panelExam.InitPanel(questions.FirstOrDefault(), panelAnswer, OnSubmitAnswers);
	}

	private void PreparePreQuizUi(PreQuiz question) {
		questionAreaBlock2.SetActive(true);
		explanationAreaBlock2.SetActive(true);
		panelReading.gameObject.SetActive(true);
		panelReading.InitPanelPreQuiz(question, panelAnswer, OnSubmitPreQuizAnswers);
	}

	private void AdjustAnswerPanel() {
		// Skips setup when there is no answer panel or no current question.
		if(panelAnswer == null) return;
		var question = _currentQuestions.FirstOrDefault();
		if(question == null) return;
		panelAnswer.InitAnswerPanel(question, OnSubmitAnswers);
	}

	private void AdjustPreQuizAnswerPanel() {
		if(panelAnswer != null) {
			// The pre-quiz answer panel is built from the question stored under PreQuizQuestionId,
			// not from _currentQuestions.
			panelAnswer.InitAnswerPanel(Singleton<QuestionManager>.Instance.GetQuestion(Question.PreQuizQuestionId), OnSubmitPreQuizAnswers);
		}
	}

    private async UniTask CheckAndShowFunctionTips() {
	    // The completion source resolves immediately when no tip is shown, or when the shown tip
	    // hides. The webview is paused while the tip is up and resumed on hide. PrepareUi awaits
	    // this, so the countdown starts only afterwards.
	    var cache = new UniTaskCompletionSource();
	    var isShowed = Singleton<FunctionTipManager>.Instance.CheckAndShowFunctionTip(
		    FunctionTipQuestion.ZoomPinch(
			    onBeforeShow: () => {
				    webviewObj.Pause();
			    },
			    onAfterHide: () => {
				    webviewObj.Resume();
				    cache.TrySetResult();
			    }));

	    if (!isShowed) cache.TrySetResult();

	    await cache.Task;
    }

	private void CheckAndShowTutorialStep() {
		// Applies only to tutorial battles. It marks the view as tutorial, which disables TimesUp
		// and mission refresh, and replaces the remaining time with TutorialRemainSeconds before
		// advancing the tutorial step.
		var attackResult = Singleton<AttackManager>.Instance.GetTryAttackResult();
		if(attackResult == null || attackResult.BattleType != (int) TryAttackResult.AttackBattleType.Tutorial)
			return;
		_isTutorial = true;
		_remainSeconds = TutorialRemainSeconds;

		attackResult.TutorialAttack.NextStep();
	}

	private void OnSubmitAnswers(string[] answers, bool isTemp) {
		// Routing order: exam answers first, then tutorial battles, then ordinary questions.
		// Ordinary answers are reordered through the cache keyed by the question's q_info_id
		// before submitting.
		if(_isSubmitting) return;
		if(_currentQuestions[0].isExam)
			SubmitExamAnswers(answers);
		else if(Singleton<AttackManager>.Instance.GetTryAttackResult() is TryAttackResult tryAttackResult
		        && tryAttackResult.BattleType == (int) TryAttackResult.AttackBattleType.Tutorial)
			SubmitTutorialAnswer(answers);
		else
			SubmitAnswer(
				Singleton<QuestionManager>.Instance.GetRearrangedAnswerFromCache(answers, _currentQuestions[0].q_info_id),
				false);
	}

	private void OnSubmitExamReadingAnswers(string[] answers, bool isTemp) {
		// Exam reading answers are reordered using the reading panel's own question rather than
		// _currentQuestions.
		SubmitExamReadingAnswer(Singleton<QuestionManager>.Instance.GetRearrangedAnswerFromCache(answers, panelReading.question.q_info_id));
	}

	private void OnSubmitPreQuizAnswers(string[] answers, bool isTemp) {
		if(!_isSubmitting) {
			SubmitPreQuizAnswer(answers);
		}
	}

	/// <summary>
	/// Submit a answer to server to check correct or not.
	/// </summary>
	/// <param name="answers">Selected answers</param>
	/// <param name="isTimeout">True if it is timeout</param>
	private async void SubmitAnswer(string[] answers, bool isTimeout = false) {
		// Setting _isSubmitting first stops the countdown and blocks another submit. The webview
		// is hidden and destroyed before the request, so the explanation later builds a new one.
		// On the timeout path no loading modal is shown.
		_isSubmitting = true;
		var question = _currentQuestions[0];
		btnQuitFighting.gameObject.SetActive(false);

		if(!isTimeout) {
			Singleton<ModalFactory>.Instance.ShowLoadingModal();
		}
		textTimeRemain.gameObject.SetActive(false);
		webviewObj.HideWebView();
		webviewObj.Destroy();

		try {
			await Singleton<AttackManager>.Instance.DoSubmit(answers, question.id, isTimeout);
			// Reading questions update their history and indicators from the submit result before
			// the result screen appears.
			if(_currentQuestions[0].ques_type_id == (int)Question.QuestionType.Reading) {
				var submitResult_ = Singleton<AttackManager>.Instance.GetAttackResult();
				panelReading.ReplaceAnsweredReadingHistories(submitResult_);
				panelReading.SetReadingIndicatorResult();
			}
			Singleton<ModalFactory>.Instance.HideLoadingModal();
			// FightingFinish is not awaited, so the explanation fetch runs while the result
			// animation plays.
			FightingFinish();
			var submitResult = Singleton<AttackManager>.Instance.GetAttackResult();
			PlayResultAnimation(submitResult.correct);
			_currentPanel = PanelResult;
		} catch(Exception e) {
			// Even on failure the reading indicator is refreshed. The submit tip then goes back to
			// the map unless this was a timeout.
			if(_currentQuestions[0].ques_type_id == (int)Question.QuestionType.Reading) panelReading.SetReadingIndicatorResult();
			Singleton<AnalyticsManager>.Instance.Log(AnswerQuestionEvents.AnswerException(e.Message));
			HandleSubmitException(isTimeout);
		}
	}

	/// <summary>
	/// Stores the answers as temporary exam answers and marks the current indicator answered. It
	/// then lets panelExam either finish or move to the next exam question.
	/// </summary>
	private void SubmitExamReadingAnswer(string[] answers) {
		panelExam.SubmitExamTempAnswers(answers);
		if(QuestionView.Instance.GetCurrentQuestion().isExam)
			QuestionView.Instance.panelExam.SetCurrentExamQuestionIndicatorAnswered();
		Singleton<ModalFactory>.Instance.ShowLoadingModal();
		webviewObj.HideWebView();
		panelExam.FinishOrToNext();
	}

	/// <summary>
	/// Submit the pre quiz answers to server
	/// </summary>
	/// <param name="answers">Selected answers</param>
	private async void SubmitPreQuizAnswer(string[] answers) {
		// The response JSON must contain "type", "text" and "button_text". A missing key throws
		// into the catch below.
		Singleton<QuestionManager>.Instance.ResetPreQuizData();
		_isSubmitting = true;
		btnQuitFighting.gameObject.SetActive(false);

		Singleton<ModalFactory>.Instance.ShowLoadingModal();
		
		textTimeRemain.gameObject.SetActive(false);
		webviewObj.HideWebView();

		try {
			var response = await Singleton<PreQuizManager>.Instance.DoSubmitPreQuizAnswers(answers);
			var preQuizQuestDataDict = response.GetJsonData();
			Singleton<ModalFactory>.Instance.HideLoadingModal();
			FightingFinish();
			if(preQuizQuestDataDict["type"].ToString() == CodePreQuiz) {
				Singleton<ModalFactory>.Instance.ShowTip(preQuizQuestDataDict["text"].ToString(), ContinuePreQuiz, preQuizQuestDataDict["button_text"].ToString());
			}
			else {
				Singleton<ModalFactory>.Instance.ShowTip(preQuizQuestDataDict["text"].ToString(), FinishPreQuiz, preQuizQuestDataDict["button_text"].ToString());
			}
		} catch(Exception exception) {
			Singleton<AnalyticsManager>.Instance.Log(AnswerQuestionEvents.AnswerException(exception.Message));
			HandleSubmitException();
		}
	}

	/// <summary>
	/// Submit exam answers
	/// </summary>
	/// <param name="answers">Selected answers</param>
	private async void SubmitExamAnswers(string[] answers) {
		_isSubmitting = true;
		// Only the first element is sent as the exam answer payload.
		var param = answers[0];

		Singleton<ModalFactory>.Instance.ShowLoadingModal();

		try {
			var response = await Singleton<AttackManager>.Instance.DoSubmitExamAnswers(param);
			var resultData = response.GetJsonData();
			// The parsed result drives both the exam indicator and the exam dashboard. The correct
			// sound plays regardless of the score.
			_examResult = new ExamResult(resultData);
			panelExam.SetExamIndicatorResult(_examResult);
			ExamFightingFinish();
			PlaySubmitAnimation();
			Singleton<AudioController>.Instance.PlayFightingCorrectSound();
			return;
		} catch(ResponseHasErrorException e) {
			Debug.LogError($"{e.ErrorCode}: {e.Message}");
			Singleton<ModalFactory>.Instance.ShowTip(ScriptLocalization.Get("Question/Exam/ExamSubmitError"), ExitResultToMap);
		} catch(Exception e) {
			Singleton<ModalFactory>.Instance.ShowTip(e.Message, ExitResultToMap);
		} finally {
			Singleton<ModalFactory>.Instance.HideLoadingModal();
		}
	}

	/// <summary>
	/// Submit the answers for tutorial mode
	/// </summary>
	/// <param name="answers">Selected answers</param>
	public async void SubmitTutorialAnswer(string[] answers) {
		// The tutorial submit is not awaited. The correctness read below comes from
		// GetAttackResult right after the call. Result buttons are made non-interactive and a
		// transparent highlight layer is shown, and after 3 seconds the tutorial moves to its next
		// step.
		_isSubmitting = true;
		textTimeRemain.gameObject.SetActive(false);
		webviewObj.HideWebView();
		
		var tutorialAttack = Singleton<AttackManager>.Instance.GetTryAttackResult().TutorialAttack;
		Singleton<AttackManager>.Instance.DoSubmitTutorial(answers);
		tutorialAttack.HideCurrentStep();

		Singleton<HighlightManager>.Instance.ShowHighlightLayer(HighlightLayer.LayerType.Transparent);
		btnMediaExplanation.gameObject.SetActive(false);
		btnResultExplanation.interactable = false;
		btnResultExit.interactable = false;
		animatorFightingFadeOut.SetBool(IsTrigger, true);
		btnResultExplanation.gameObject.SetActive(true);
		
		if(Singleton<AttackManager>.Instance.GetAttackResult().correct) {
			PlayCorrectAnimation();
		}else {
			PlayIncorrectAnimation();
		}
		_currentPanel = PanelResult;
		
		await UniTask.Delay(TimeSpan.FromSeconds(3f));
		tutorialAttack.NextStep();
	}

	/// <summary>
	/// Play correct animation in fight result dashboard
	/// </summary>
	private void PlayCorrectAnimation() {
		Singleton<AudioController>.Instance.PlayFightingCorrectSound();
		var imgWood = Singleton<ResourcesManager>.Instance.GetResources(SpriteWoodPath + "room_correct") as Sprite;
		var imgText = Singleton<ResourcesManager>.Instance.GetResources(SpriteWoodPath + "icon_correct") as Sprite;
		imgAniRightWood.sprite = imgWood;
		imgAniCorrectOrNot.sprite = imgText;
		PlaySubmitAnimation();
	}

	/// <summary>
	/// Play incorrect animation in fight result dashboard
	/// </summary>
	private void PlayIncorrectAnimation() {
		// Same as the correct case but with the wrong-state sprites and sound. The webview is also
		// hidden.
		Singleton<AudioController>.Instance.PlayFightingInCorrectSound();
		webviewObj.HideWebView();
		var imgWood = Singleton<ResourcesManager>.Instance.GetResources(SpriteWoodPath + "room_wrong") as Sprite;
		var imgText = Singleton<ResourcesManager>.Instance.GetResources(SpriteWoodPath + "icon_wrong") as Sprite;
		imgAniRightWood.sprite = imgWood;
		imgAniCorrectOrNot.sprite = imgText;
		PlaySubmitAnimation();
	}

	/// <summary>
	/// Play correct or incorrect animation
	/// </summary>
	private async void PlaySubmitAnimation() {
		// Timeline: the result animator starts at once, the result panel appears after 1 second,
		// and the dashboard fills after another 0.3 seconds. Only then is the result-animation
		// guard cleared.
		examIndicatorBg.SetActive(false);
		animatorResult.gameObject.SetActive(true);
		animatorResult.SetBool(IsTrigger, true);
		await UniTask.Delay(TimeSpan.FromSeconds(1f));
		panelResult.SetActive(true);
		animatorResultPanel.SetBool(IsTrigger, true);
		await UniTask.Delay(TimeSpan.FromSeconds(0.3f));
		if(GetCurrentQuestion().isExam) {
			ShowExamDashBoard();
		}
		else{
			ShowResultDashBoard();
		}
		_isPlayingResultAnimation = false;
	}

	/// <summary>
	/// Show the result dash board when question result is fetched
	/// </summary>
	private void ShowResultDashBoard() {
		// These defaults are what a times-up result shows: no props, not correct, and "0" damage
		// and money.
		var hasProps = false;
		var isHealQuestion = false;
		var isCorrect = false;
		var isCriticalDamage = false;
		var totalDamage = "0";
		var totalMoney = "0";
		var monsterId = 0;
		if(!_isTimesUp) {
			var submitResult = Singleton<AttackManager>.Instance.GetAttackResult();
			isCorrect = submitResult.correct;
			isHealQuestion = submitResult.battle_type == (int) AttackManager.BattleType.Train;
			var isAttackQuestion = submitResult.battle_type == (int) AttackManager.BattleType.Attack;
			// Props are shown only for a correct answer that reports props.
			hasProps = isCorrect && submitResult.has_props;
			// Attack battles show total_damage and Train battles show heal_value. Any other battle
			// type leaves "0".
			if(isAttackQuestion) {
				totalDamage = submitResult.total_damage.ToString();
			} else if(isHealQuestion) {
				totalDamage = submitResult.heal_value.ToString();
			}
			totalMoney = submitResult.money.ToString();
			monsterId = submitResult.monster_id;
			isCriticalDamage = submitResult.isCriticalDamage;
		}
		resultNoProps.SetActive(!hasProps);
		resultWithProps.SetActive(hasProps);

		var panel = hasProps ? resultWithProps : resultNoProps;
		var attackText = panel.FindChild(CriticalDamageParent).FindChild("LabelAttack").GetComponent<Text>();
		var damageText = panel.FindChild(CriticalDamageParent).FindChild("TextAttack").GetComponent<Text>();
		var moneyText = panel.FindChild("TextMoney").GetComponent<Text>();

		if(hasProps) {
			var propImage = GameObject.Find("ImageAwardProp");
			if(propImage !=null && propImage.GetComponent<PropImage>() != null) {
				propImage.GetComponent<PropImage>().SetPropImageData(Singleton<PropsManager>.Instance.GetPropImageData(monsterId));
			}
		}

		damageText.text = totalDamage;
		moneyText.text = totalMoney;
		attackText.text = isHealQuestion ? ScriptLocalization.Get("Room/ResultPanel/HealValue") : ScriptLocalization.Get("Room/ResultPanel/AttackPower");

		UpdateMissionProgress(isCorrect);

		// Heal results stop here, so the damage-info button and critical effect are never enabled
		// for them.
		if(isHealQuestion) {
			return;
		}

		var damageParent = panel.FindChild(CriticalDamageParent);
		if(damageParent == null) {
			return;
		}

		// The damage-info button and scale animation are enabled only when there are damage
		// details. The object is recorded so the back-to-result button can re-trigger it.
		if(Singleton<AttackManager>.Instance.GetAttackResult().damageDetail.Count > 0) {
			_btnAttackObj = damageParent;
			damageParent.FindChild(BtnDamageInfoName).GetComponent<Button>().interactable = true;
			damageParent.GetComponent<Animator>().SetTrigger(Scale);
		}

		if(!isCriticalDamage) {
			return;
		}

		// The critical image is enabled and animated, and it is recorded for re-triggering after
		// returning from the explanation.
		damageParent.FindChild(CriticalDamageObject).GetComponent<Image>().enabled = true;
		damageParent.FindChild(CriticalDamageObject).GetComponent<Animator>().SetTrigger(StartCriticalEffect);
		_criticalAttackObj = damageParent.FindChild(CriticalDamageObject).gameObject;
	}

	/// <summary>
	/// Show the result dashboard for exam type question 
	/// </summary>
	private void ShowExamDashBoard() {
		resultExam.SetActive(true);
		var textMoney = resultExam.FindChild("TextMoney").GetComponent<Text>();
		var textCorrect = resultExam.FindChild("TextCorrect").GetComponent<Text>();
		var textRate = resultExam.FindChild("TextRate").GetComponent<Text>();
		textMoney.text = _examResult.money.ToString();
		// A questionCount of zero shows the localized grading text in both fields. Otherwise it
		// shows, for example, "7/10", and a correctRate of 0.5 shows as "50%".
		if(_examResult.questionCount == 0) {
			var grading = ScriptLocalization.Get("Question/Grading");
			textCorrect.text = grading;
			textRate.text = grading;
		}else {
			textCorrect.text = $"{_examResult.correctCount}/{_examResult.questionCount}";
			textRate.text = $"{_examResult.correctRate * 100}%";
		}

		// Exams always count as correct for the mission refresh.
		UpdateMissionProgress(true);
	}

	private async void UpdateMissionProgress(bool isCorrect) {
		// Mission progress is refreshed only for correct answers outside the tutorial.
		if(!isCorrect || _isTutorial) return;

		await Singleton<MissionCenter>.Instance.RefreshMissionList();
	}

	private static void ShowDamageDetail() {
		var attackResult = Singleton<AttackManager>.Instance.GetAttackResult();
		// Each damage detail entry appears on its own line in a centered tip.
		var damageDetails = string.Join("\n", attackResult.damageDetail);
		Singleton<ModalFactory>.Instance.ShowTip(damageDetails, null, ScriptLocalization.Get("Global/Close"), TextAlignmentOptions.Center);
	}

	/// <summary>
	/// Reset all damage object
	/// </summary>
	private void ResetDamageObject() {
		// Only the result variant that is currently active is reset. Its critical image is
		// disabled, its damage-info button made non-interactive, and both animators are set back
		// to Default.
		_criticalAttackObj = null;
		_btnAttackObj = null;
		if(resultNoProps.activeSelf) {
			resultNoProps.FindChild(CriticalDamageParent).FindChild(CriticalDamageObject).GetComponent<Image>().enabled = false;
			resultNoProps.FindChild(CriticalDamageParent).FindChild(BtnDamageInfoName).GetComponent<Button>().interactable = false;
			resultNoProps.FindChild(CriticalDamageParent).FindChild(CriticalDamageObject).GetComponent<Animator>().SetTrigger(Default);
			resultNoProps.FindChild(CriticalDamageParent).GetComponent<Animator>().SetTrigger(Default);
		}
		if(resultWithProps.activeSelf) {
			resultWithProps.FindChild(CriticalDamageParent).FindChild(CriticalDamageObject).GetComponent<Image>().enabled = false;
			resultWithProps.FindChild(CriticalDamageParent).FindChild(BtnDamageInfoName).GetComponent<Button>().interactable = false;
			resultWithProps.FindChild(CriticalDamageParent).FindChild(CriticalDamageObject).GetComponent<Animator>().SetTrigger(Default);
			resultWithProps.FindChild(CriticalDamageParent).GetComponent<Animator>().SetTrigger(Default);
		}
	}

	private async UniTask LoadQuestionFromLocal(string filePath) {
		// Builds webviewObj from whatever target and purpose the builder already holds. It then
		// hands the webview to the reading or exam panel; during a pre-quiz it always goes to the
		// reading panel.
		var webUrl = UrlUtil.GetLocalFileUrl(filePath);

		_webviewBuilder.Url(webUrl);
		webviewObj = _webviewBuilder.Build();
		
		if(!Singleton<QuestionManager>.Instance.isDoingPreQuiz) {
			switch(_currentQuestions[0].ques_type_id) {
				case -99999:
					panelExam.SetWebViewObject(webviewObj);
					break;
				case (int)Question.QuestionType.Reading:
					panelReading.SetWebViewObject(webviewObj);
					break;
			}
		} else {
			panelReading.SetWebViewObject(webviewObj);
		}
		
		QuestionRenderer.PrepareWebAssets();
		// Not awaited: the progress loop runs each frame alongside the load below.
		ShowWebViewLoadingProgress(webviewObj);
		try {
			// Reading questions and pre-quizzes are loaded through the reading panel's first view.
			// Every other type loads the webview directly.
			if(Singleton<QuestionManager>.Instance.isDoingPreQuiz || _currentQuestions[0].ques_type_id == (int)Question.QuestionType.Reading)
				await panelReading.ToFirstView();
			else
				await webviewObj.Load();
		} finally {
			// The modal is hidden even when loading throws. The exception still reaches the
			// caller's catch.
			Singleton<ModalFactory>.Instance.HideLoadingModal();
		}
	}

	/// <summary>
	/// Show fade out animation, and fetch explanation
	/// </summary>
	private async void FightingFinish() {
		// The explanation buttons are disabled and the media button hidden until the fetch for the
		// current question completes, and the flags tell ShowExplanation to wait.
		animatorFightingFadeOut.SetBool(IsTrigger, true);

		_isFetchingExplanation = true;
		btnResultExplanation.interactable = false;
		btnMediaExplanation.interactable = false;
		btnMediaExplanation.gameObject.SetActive(false);
		await Singleton<QuestionManager>.Instance.GetExplanationByQId(_currentQuestions[0].id);

		_isExplanationLoaded = true;
		_isFetchingExplanation = false;

		var hasMediaExplanation = Singleton<QuestionManager>.Instance.SavedExplanationHasMediaExplanation();
		var isQuizMode = Singleton<MissionCenter>.Instance.CurrentMissionMode() == "quiz";
		// The detail answer button is shown when the course allows detailed answers and the
		// mission mode is not "quiz". The media button also needs a non-PDF question whose saved
		// explanation has media.
		var isShowDetailAnswer = Singleton<CourseManager>.Instance.CurrentCourse.IsShowDetailAnswer && !isQuizMode;
		var isMediaExplanationAvailable = 
			isShowDetailAnswer &&
			!GetCurrentQuestion().isPdfQuestion && 
			hasMediaExplanation;

		btnResultExplanation.interactable = true;
		btnMediaExplanation.interactable = true;
		btnResultExplanation.gameObject.SetActive(isShowDetailAnswer);
		btnMediaExplanation.gameObject.SetActive(isMediaExplanationAvailable);
	}

	/// <summary>
	/// Show fade out animation(for exam question type)
	/// </summary>
	private void ExamFightingFinish() {
		// Exams fetch no explanation here. The media button depends only on the detail-answer
		// setting, exam quiz mode and the PDF flag, not on the explanation content.
		animatorFightingFadeOut.SetBool(IsTrigger, true);

		var isShowDetailAnswer = Singleton<CourseManager>.Instance.CurrentCourse.IsShowDetailAnswer && !IsExamQuizMode();
		var isMediaExplanationAvailable = isShowDetailAnswer && !GetCurrentQuestion().isPdfQuestion;
		btnResultExplanation.gameObject.SetActive(isShowDetailAnswer);
		btnMediaExplanation.gameObject.SetActive(isMediaExplanationAvailable);
	}

	/// <summary>
	/// Show result animation test in answer result
	/// </summary>
	/// <param name="result">True if answer is correct</param>
	private void PlayResultAnimation(bool result) {
		// If a result animation is already running, for example one started by TimesUp, a later
		// call returns without logging or playing anything.
		if(_isPlayingResultAnimation) return;
		_isPlayingResultAnimation = true;
		if(result) {
			Singleton<AnalyticsManager>.Instance.Log(AnswerQuestionEvents.AnswerCorrect());
			PlayCorrectAnimation();
		} else {
			Singleton<AnalyticsManager>.Instance.Log(AnswerQuestionEvents.AnswerWrong());
			PlayIncorrectAnimation();
		}
	}

	/// <summary>
	/// ContinuePreQuiz hands off to the map scene manager to continue, while FinishPreQuiz reloads
	/// the scene.
	/// </summary>
	private static void ContinuePreQuiz() {
		Singleton<MapSceneManager>.Instance.ContinuePreQuiz();
	}

	private static void FinishPreQuiz() {
		Singleton<MapSceneManager>.Instance.ReloadScene();
	}

	private void TimesUp() {
		// Tutorials never time out.
		if(_isTutorial) {
			return;
		}
		_remainSeconds = 0;
		textTimeRemain.text = "00:00:00";

		// Exams close all modals after a delay and let panelExam force-submit its collected
		// answers.
		if(GetCurrentQuestion().isExam) {
			Singleton<ModalFactory>.Instance.HideAllModals(isDelay: true);
			panelExam.ForceSubmitExamAnswers();
		} else {
			// _isTimesUp is set before SubmitAnswer, so the countdown stops and
			// ShowResultDashBoard uses its zero defaults. Pre-quiz has nothing to submit on
			// timeout. The wrong-answer animation starts here without waiting for the server
			// result.
			_isTimesUp = true;
			
			if(!Singleton<QuestionManager>.Instance.isDoingPreQuiz) {
				var answers = Singleton<QuestionManager>.Instance.GetTimesUpAnswer(GetCurrentQuestion());
				SubmitAnswer(answers, _isTimesUp);
			}
			
			FightingFinish();
			HideForTimesUp();
			PlayResultAnimation(false);
		}
	}

	/// <summary>
	/// Hides the answer panel and webview, plus the reading panel for reading questions. For exams
	/// it also hides the exam panel and its question card.
	/// </summary>
	private void HideForTimesUp() {
		panelAnswer.Hide(true);
		webviewObj.HideWebView();
		if(GetCurrentQuestion().ques_type_id == (int)Question.QuestionType.Reading) {
			panelReading.Hide();
		}

		if(!GetCurrentQuestion().isExam) return;
		panelExam.Hide();
		panelExam.panelQCard.Hide();
	}

	/// <summary>
	/// True only for exam questions whose mission_mode equals 2. ExamFightingFinish uses it to hide
	/// the explanation buttons.
	/// </summary>
	private bool IsExamQuizMode() {
		return GetCurrentQuestion().isExam && GetCurrentQuestion().mission_mode == 2;
	}
}
