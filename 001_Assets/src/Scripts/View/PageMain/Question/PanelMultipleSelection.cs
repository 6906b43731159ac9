/*
 * Presents multiple-choice buttons that toggle independently across swipe pages. Buttons are
 * labeled 1, 2 and so on, or A, B and so on; in alphabet mode the letters found in the earlier
 * answers are checked again. During an exam, each toggle either emits the current checked set when
 * the exam is on a reading question, or stores it as temporary exam answers. The submit button
 * emits the set with false as the second argument. Hide rewinds to the first page and unchecks
 * every button.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PanelMultipleSelection : PanelAnswer {
	public SwipePage swipePage;
	public Button btnSubmit;
	public Button btnRightArrow;
	public Button btnLeftArrow;

	private string[] _answers;

	public override void InitPanel(Question question, string[] answers = null) {
		_answers = answers;

		swipePage.Initialize();
		AdjustSelectionButtons(question.answer_type);
		AddBtnListeners();
	}

	public override void InitPanelWithQuestionChoice(string[] answers = null) {
		_answers = answers;

		swipePage.Initialize();
		AdjustSelectionButtons("alphabet");
		AddBtnListeners();
	}

	public override bool IsOnResumeShowWebview() {
		return true;
	}

	private void AdjustSelectionButtons(string answerType) {
		// All checks are cleared first, so a reused panel shows only the restored answers.
		ResetAnswers();
		var selectionButtons = GetSelectionButtons();

		int order;
		switch (answerType) {
			case "number":
				order = 1;
				foreach (var selectionButton in selectionButtons) {
					AddAnswerBtn(selectionButton, order.ToString());

					order++;
				}

				break;

			case "alphabet":
				// Labels advance from 'A' by character code, e.g. the third button becomes "C";
				// only this mode restores checks from _answers, and an unrecognized answer type
				// leaves the labels unchanged.
				order = (int) 'A';
				foreach (var selectionButton in selectionButtons) {
					var selectionBtnText = Convert.ToChar(order).ToString();
					AddAnswerBtn(selectionButton, selectionBtnText);
					if (_answers != null && _answers.Contains(selectionBtnText)) {
						((CheckButton)selectionButton).Check();
					}

					order++;
				}

				break;
		}

		swipePage.SetToFirstPage();
	}

	private void AddAnswerBtn(Button btn, string btnText) {
		btn.GetComponentInChildren<Text>().text = btnText;
		BindAnsBtnEvent(btn);
	}

	/// <summary>
	/// Returns the labels of checked buttons in button order, e.g. A and C checked gives ["A",
	/// "C"].
	/// </summary>
	private string[] GetAllAnsTexts() {
		return GetSelectionButtons()
			.Where(btn => ((CheckButton)btn).IsChecked)
			.Select(btn => btn.GetComponentInChildren<Text>().text)
			.ToArray();
	}

	private void ResetAnswers() {
		foreach (var selectionButton in GetSelectionButtons()) {
			((CheckButton)selectionButton).Uncheck();
		}
	}

	private void BindAnsBtnEvent(Button btn) {
		btn.onClick.RemoveAllListeners();
		btn.onClick.AddListener(() => { OnBtnAnsClicked((CheckButton)btn); });
	}

	private void AddBtnListeners() {
		btnSubmit.onClick.RemoveAllListeners();
		btnSubmit.onClick.AddListener(OnBtnSubmitClicked);
		btnRightArrow.onClick.RemoveAllListeners();
		btnRightArrow.onClick.AddListener(OnRightArrowClicked);
		btnLeftArrow.onClick.RemoveAllListeners();
		btnLeftArrow.onClick.AddListener(OnLeftArrowClicked);
	}

	private void OnBtnAnsClicked(CheckButton btn) {
		if (btn.IsChecked) {
			btn.Uncheck();
		}
		else {
			btn.Check();
		}

		if (Singleton<QuestionView>.Instance.GetCurrentQuestion().isExam) {
			var panelExam = Singleton<QuestionView>.Instance.panelExam;
			if (panelExam.isCurrentReading) {
				// Passes true as the second argument, unlike the submit button, which passes
				// false.
				EmitOnSubmitAnswers(GetAllAnsTexts(), true);
			}
			else {
				panelExam.SubmitExamTempAnswers(GetAllAnsTexts());
			}
		}

		// The animation is not awaited, so the check state and submissions are already done when
		// it plays.
		btn.PlayOnClickAnimation();
	}

	private void OnBtnSubmitClicked() {
		if (GetOnSubmitAnswersCallback() != null) {
			EmitOnSubmitAnswers(GetAllAnsTexts(), false);
		}
	}

	private void OnRightArrowClicked() {
		swipePage.MoveToNext();
	}


	private void OnLeftArrowClicked() {
		swipePage.MoveToPrevious();
	}

	public override void Hide() {
		swipePage.SetToFirstPage();
		ResetAnswers();
		base.Hide();
	}
}
