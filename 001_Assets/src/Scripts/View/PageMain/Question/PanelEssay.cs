/*
 * Handles a single free-text answer. The answer button opens EssayModal prefilled with the current
 * text; its callback stores the new text and restores the reading panel, the indicator panels and
 * the web view. The submit button marks the answer as submitted and sends it as a one-element
 * array through EmitOnSubmitAnswers. InitPanel and InitPanelWithQuestionEssay perform the same
 * setup, taking the first entry of answers as the earlier answer.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx.Async;

public class PanelEssay : PanelAnswer {
	public GameObject panelRead;
	public EssayModal essayModal;
	public Button btnAnswer;
	public Button btnSubmit;
	private string _answer;
	private bool _isSubmitted;

	public override void InitPanel(Question question, string[] answers = null) {
		_answer = answers == null ? "" : answers[0];
		// A non-empty earlier answer counts as already submitted.
		_isSubmitted = !string.IsNullOrEmpty(_answer);

		essayModal.inputField.text = _answer;
		AddBtnListeners();
	}

	public override void InitPanelWithQuestionEssay(string[] answers = null) {
		_answer = answers == null ? "" : answers[0];
		_isSubmitted = !string.IsNullOrEmpty(_answer);

		essayModal.inputField.text = _answer;
		AddBtnListeners();
	}

	/// <summary>
	/// The web view reappears on resume only when the essay modal is not showing.
	/// </summary>
	public override bool IsOnResumeShowWebview() {
		return essayModal == null || !essayModal.gameObject.activeSelf;
	}

	public void HideModal() {
		if (essayModal != null && essayModal.gameObject.activeSelf) {
			essayModal.HideModal();
		}
	}

	/// <summary>
	/// Marks the current exam question's indicator as answered only when the answer is both
	/// submitted and non-empty; editing in the modal alone does not set _isSubmitted.
	/// </summary>
	private void CheckAnswered() {
		if (!IsAnswered()) return;

		if (IsExam()) {
			Singleton<QuestionView>.Instance.panelExam
				.SetCurrentExamQuestionIndicatorAnswered();
		}
	}

	private bool IsAnswered() {
		return _isSubmitted && !string.IsNullOrEmpty(_answer);
	}

	private string[] GetAllAnsTexts() {
		return new[] {_answer};
	}

	private void AddBtnListeners() {
		if (btnSubmit != null) {
			btnSubmit.onClick.RemoveAllListeners();
			btnSubmit.onClick.AddListener(OnBtnSubmitClicked);
		}

		if (btnAnswer != null) {
			btnAnswer.onClick.RemoveAllListeners();
			btnAnswer.onClick.AddListener(OnBtnAnswerCLicked);
		}
	}

	private async void OnBtnAnswerCLicked() {
		GetQuestionWebview().HideWebView();

		if (IsExam()) {
			Singleton<QuestionView>.Instance.panelExam.HideIndicatorPanel();
		}

		if (IsReading()) {
			Singleton<QuestionView>.Instance.panelReading.HideIndicatorPanel();
		}

		if (essayModal == null) return;
		if (panelRead != null) {
			panelRead.SetActive(false);
		}

		// A short pause follows hiding the web view and panels, before the modal opens.
		await UniTask.Delay(TimeSpan.FromSeconds(0.2f));
		essayModal.OpenModal(_answer, inputText => {
			_answer = inputText;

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

			CheckAnswered();
		});
	}

	private void OnBtnSubmitClicked() {
		_isSubmitted = true;

		if (GetOnSubmitAnswersCallback() != null) {
			EmitOnSubmitAnswers(GetAllAnsTexts(), false);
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
}
