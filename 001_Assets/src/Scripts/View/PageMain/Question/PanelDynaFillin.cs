/*
 * Drives the fill-in answer panel. The first ans_slot_count selection buttons are labeled 1, 2, 3
 * and so on, each tied to an AnswerState that holds its typed text, and the remaining buttons are
 * disabled. Tapping a slot hides the web view and the indicator panels and opens FillinModal with
 * the current text; closing the modal restores them. Confirming stores the text, checks or
 * unchecks the slot and pushes temporary exam answers, and once every slot is checked the swipe
 * page moves to page 1. The submit button sends all slot texts through EmitOnSubmitAnswers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;

public class PanelDynaFillin : PanelAnswer {
	private const bool ButtonEnable = true;
	private const bool ButtonDisable = false;

	public GameObject panelRead;
	public FillinModal fillInModal;
	public SwipePage swipePage;
	public Button btnSubmit;
	public Button btnRightArrow;
	public Button btnLeftArrow;
	/// <summary>
	/// Maps a slot label such as "3" to its state; OnBtnAnsClicked looks a slot up by the label
	/// text shown on its button.
	/// </summary>
	private Dictionary<string, AnswerState> _answerStateMap = new Dictionary<string, AnswerState>();
	private string[] _answers;

	public override void InitPanel(Question question, string[] answers = null) {
		// A fresh map is made for each question, so states from the previous question are not
		// carried over.
		_answerStateMap = new Dictionary<string, AnswerState>();
		_answers = answers;

		swipePage.Initialize();
		AdjustAnswerButtons(question.ans_slot_count);
		AddBtnListeners();
	}

	/// <summary>
	/// The web view reappears on resume only when no fill-in modal is open.
	/// </summary>
	public override bool IsOnResumeShowWebview() {
		return fillInModal == null || !fillInModal.gameObject.activeSelf;
	}

	public void HideModal() {
		if (fillInModal != null && fillInModal.gameObject.activeSelf) {
			fillInModal.HideModal();
		}
	}

	private void AdjustAnswerButtons(int answerSlotCount) {
		ResetAnswers();

		var selectionButtons = GetSelectionButtons();

		var order = 1;
		foreach (var selectionButton in selectionButtons) {
			var selectionButtonText = selectionButton.GetComponentInChildren<Text>();

			// With answerSlotCount 2 and four buttons, buttons 1 and 2 become slots "1" and "2",
			// and buttons 3 and 4 are made non-interactable with their text hidden.
			if (order <= answerSlotCount) {
				SetAnswerBtn(selectionButton, ButtonEnable, selectionButtonText);
				AddAnswerBtn(selectionButton, order, selectionButtonText);
			}
			else {
				SetAnswerBtn(selectionButton, ButtonDisable, selectionButtonText);
			}

			order += 1;
		}

		swipePage.SetToFirstPage();
	}

	private static void SetAnswerBtn(Button btn, bool isEnable, Text text) {
		if (btn == null) return;

		btn.interactable = isEnable;
		((CheckButton)btn).Uncheck();

		if (text != null) {
			text.enabled = isEnable;
		}
	}

	private AnswerState GetAnswerState(string ansBtnText) {
		AnswerState answerState;
		_answerStateMap.TryGetValue(ansBtnText, out answerState);
		return answerState;
	}

	private void AddAnswerBtn(Button btn, int order, Text text) {
		var ansBtnText = order.ToString();
		text.text = ansBtnText;

		var answerState = GetAnswerState(ansBtnText);
		if (answerState == null) {
			answerState = new AnswerState();
			_answerStateMap.Add(ansBtnText, answerState);
		}

		answerState.AnswerButton = (CheckButton)btn;
		if (_answers != null) {
			// Restores a prior answer by position, so answers[0] fills slot "1"; a non-empty text
			// shows the slot as checked.
			answerState.AnswerText = _answers[order - 1];
			if (answerState.AnswerText != "") {
				((CheckButton)btn).Check();
			}
		}
		else {
			answerState.AnswerText = "";
		}

		BindAnsBtnEvent(btn);
	}

	private bool IsAllAnswered() {
		// True once every slot button is checked; with no slots the map is empty and this also
		// returns true.
		return _answerStateMap.All(p => p.Value.AnswerButton.IsChecked);
	}

	private async void CheckAllAnswered() {
		if (swipePage == null) return;
		if (!IsAllAnswered()) return;

		// Waits half a second before swiping so the check on the last slot is visible first.
		await UniTask.Delay(TimeSpan.FromSeconds(0.5f));
		swipePage.MoveToPage(1);
	}

	private string[] GetAllAnsTexts() {
		return _answerStateMap.Select(p => p.Value.AnswerText).ToArray();
	}

	private void ResetAnswers() {
		foreach (var selectionButtonStateMap in _answerStateMap) {
			var selectionButtonState = selectionButtonStateMap.Value;

			selectionButtonState.AnswerButton.Uncheck();
			selectionButtonState.AnswerText = "";
		}
	}

	private void BindAnsBtnEvent(Button btn) {
		btn.onClick.RemoveAllListeners();
		btn.onClick.AddListener(() => { OnBtnAnsClicked(btn); });
	}

	private void AddBtnListeners() {
		if (btnSubmit != null) {
			btnSubmit.onClick.RemoveAllListeners();
			btnSubmit.onClick.AddListener(OnBtnSubmitClicked);
		}

		if (btnRightArrow != null) {
			btnRightArrow.onClick.RemoveAllListeners();
			btnRightArrow.onClick.AddListener(OnRightArrowClicked);
		}

		if (btnLeftArrow != null) {
			btnLeftArrow.onClick.RemoveAllListeners();
			btnLeftArrow.onClick.AddListener(OnLeftArrowClicked);
		}
	}

	private async void OnBtnAnsClicked(Button btn) {
		// The slot is identified by its visible label, which AddAnswerBtn set to the slot number.
		var ansBtnText = btn.GetComponentInChildren<Text>().text;
		var ansState = GetAnswerState(ansBtnText);

		GetQuestionWebview().HideWebView();

		if (IsExam()) {
			Singleton<QuestionView>.Instance.panelExam.HideIndicatorPanel();
		}

		if (IsReading()) {
			Singleton<QuestionView>.Instance.panelReading.HideIndicatorPanel();
		}

		// The click animation finishes before the modal opens.
		await ((CheckButton)btn).PlayOnClickAnimation();

		if (fillInModal == null) return;

		if (panelRead != null) {
			panelRead.SetActive(false);
		}

		var ansText = ansState == null ? "" : ansState.AnswerText;

		await UniTask.Delay(TimeSpan.FromSeconds(0.2f));

		// The first callback handles a confirmed input and the second a dismissal; both restore
		// the reading panel, indicators and web view only when panelRead is set.
		fillInModal.OpenModal(ansBtnText, ansText, inputText => {
			if (panelRead != null) {
				panelRead.SetActive(true);
				if (IsExam()) {
					Singleton<QuestionView>.Instance.panelExam.ShowIndicatorPanel();
				}

				if (IsReading()) {
					Singleton<QuestionView>.Instance.panelReading.ShowIndicatorPanel();
				}

				GetQuestionWebview().ShowWebView();
			}

			if (ansState == null) return;
			ansState.AnswerText = inputText;

			// Clearing the text unchecks the slot, so an emptied slot no longer counts toward
			// IsAllAnswered.
			if (ansState.AnswerText != "") {
				ansState.AnswerButton.Check();
			}
			else {
				ansState.AnswerButton.Uncheck();
			}

			if (IsExam()) {
				// During an exam each confirmed edit sends all slot texts as temporary answers,
				// not as a final submission.
				Singleton<QuestionView>.Instance.panelExam.SubmitExamTempAnswers(GetAllAnsTexts());
			}

			CheckAllAnswered();
		}, () => {
			if (panelRead != null) {
				panelRead.SetActive(true);
				if (IsExam()) {
					Singleton<QuestionView>.Instance.panelExam.ShowIndicatorPanel();
				}

				if (IsReading()) {
					Singleton<QuestionView>.Instance.panelReading.ShowIndicatorPanel();
				}

				GetQuestionWebview().ShowWebView();
			}

			CheckAllAnswered();
		});
	}

	private void OnBtnSubmitClicked() {
		if (GetOnSubmitAnswersCallback() != null) {
			EmitOnSubmitAnswers(GetAllAnsTexts(), false);
		}
	}

	private void OnRightArrowClicked() {
		if (swipePage != null) {
			swipePage.MoveToNext();
		}
	}


	private void OnLeftArrowClicked() {
		if (swipePage != null) {
			swipePage.MoveToPrevious();
		}
	}

	private static WebViewObj GetQuestionWebview() {
		return GameObject.Find("AnswerQuestion")
			.GetComponent<SceneObject>()
			.sceneObject
			.GetComponent<QuestionView>()
			.webviewObj;
	}

	private static bool IsExam() {
		return Singleton<QuestionView>.Instance.GetCurrentQuestion().isExam;
	}

	private static bool IsReading() {
		return Singleton<QuestionView>.Instance.IsCurrentQuestionReading();
	}

	private class AnswerState {
		public CheckButton AnswerButton;
		public string AnswerText;
	}
}
