/*
 * Shows single-choice buttons where one tap submits at once, each button emitting its answer as a
 * one-element array through EmitOnSubmitAnswers. The labels depend on the answer type: numbers,
 * letters, or localized True/False. Earlier answers are shown by swapping the button sprite to
 * spriteHighlight. AdjustSelectionButtons must run before BindSelectionBtnEvents, because each
 * click handler captures the label text present when it is bound.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PanelSelection : PanelAnswer {
	private const string FTrue = "Question/Answer/True";
	private const string FFalse = "Question/Answer/False";
	public Sprite spriteNormal;
	public Sprite spriteHighlight;

	/// <summary>
	/// Kept so that BindSelectionBtnEvents knows to map the true/false labels back to answer codes.
	/// </summary>
	private string _answerType = "";
	private string[] _answers;

	public override void InitPanel(Question question, string[] answers = null) {
		_answers = answers;

		AdjustSelectionButtons(question.answer_type);
		BindSelectionBtnEvents();
	}

	public override void InitPanelWithQuestionChoice(string[] answers = null) {
		_answers = answers;

		AdjustSelectionButtons("alphabet");
		BindSelectionBtnEvents();
	}

	public override bool IsOnResumeShowWebview() {
		return true;
	}

	private void AdjustSelectionButtons(string answerType) {
		_answerType = answerType;

		var selectionButtons = GetSelectionButtons();

		switch (answerType) {
			case "number":

				var num = 1;
				foreach (var selectionButton in selectionButtons) {
					selectionButton.gameObject.SetActive(true);
					selectionButton.GetComponentInChildren<Text>().text = num.ToString();
					num++;
				}

				break;

			case "alphabet":

				var alp = (int) 'A';
				foreach (var selectionButton in selectionButtons) {
					selectionButton.gameObject.SetActive(true);

					var chr = Convert.ToChar(alp).ToString();
					selectionButton.GetComponentInChildren<Text>().text = chr;

					if (_answers != null && _answers.Contains(chr)) {
						selectionButton.image.sprite = spriteHighlight;
					}
					else {
						selectionButton.image.sprite = spriteNormal;
					}

					alp++;
				}

				break;

			case "trueFalse":

				var bln = 1;
				foreach (var selectionButton in selectionButtons) {
					// Only the second and third buttons are used, as True and False, and all
					// others are hidden; an earlier answer of "O" highlights True and "X"
					// highlights False.
					if (bln == 2) {
						selectionButton.gameObject.SetActive(true);
						selectionButton.GetComponentInChildren<Text>().text = I2.Loc.ScriptLocalization.Get(FTrue);

						if (_answers != null && _answers[0] == "O") {
							selectionButton.image.sprite = spriteHighlight;
						}
						else {
							selectionButton.image.sprite = spriteNormal;
						}
					}
					else if (bln == 3) {
						selectionButton.gameObject.SetActive(true);
						selectionButton.GetComponentInChildren<Text>().text = I2.Loc.ScriptLocalization.Get(FFalse);

						if (_answers != null && _answers[0] == "X") {
							selectionButton.image.sprite = spriteHighlight;
						}
						else {
							selectionButton.image.sprite = spriteNormal;
						}
					}
					else {
						selectionButton.gameObject.SetActive(false);
					}

					bln++;
				}

				break;
		}
	}

	private void BindSelectionBtnEvents() {
		foreach (var selectionButton in GetSelectionButtons()) {
			// Passing true reads the label even on hidden buttons.
			var answerText = selectionButton.GetComponentInChildren<Text>(true).text;
			if (_answerType == "trueFalse") {
				// The localized True label is sent as "O", and any other label, including that of
				// a hidden button, is sent as "X".
				answerText = answerText == I2.Loc.ScriptLocalization.Get(FTrue) ? "O" : "X";
			}

			selectionButton.onClick.RemoveAllListeners();
			selectionButton.onClick.AddListener(() => {
				if (GetOnSubmitAnswersCallback() != null) {
					EmitOnSubmitAnswers(new[] {answerText}, false);
				}
			});
		}
	}
}
