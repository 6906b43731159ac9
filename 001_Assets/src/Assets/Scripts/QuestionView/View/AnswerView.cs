/*
 * Chooses which of four answer panels shows a question and wires its submit callback.
 * InitAnswerPanel hides all panels and routes by answer type. The reading and exam paths route by
 * question type id, may fetch choice or fill-in data from QuestionManager, and switch this view
 * on. Each path records the chosen panel, which later decides whether a webview shows on resume.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class AnswerView : MonoBehaviour
{
	public PanelSelection panelSelection;
	public PanelMultipleSelection panelMultipleSelection;
	[FormerlySerializedAs("panelDynaFillin")] public PanelDynaFillin panelDynaFillIn;
	public PanelEssay panelEssay;

	private PanelAnswer _currentAnswerPanel;

	public void InitAnswerPanel(Question question, PanelAnswer.OnSubmitAnswers onSubmitAnswersCallback = null)
	{
		// Hides every panel first, so only the one picked below stays on; an unmatched answer type
		// leaves all panels hidden and the last chosen panel still recorded.
		DisableAnswerPanels();
		switch (question.answer_type)
		{
			case "number":
			case "alphabet":
				// Example: a number question with 3 answer slots gets the multiple selection
				// panel; with 1 slot it gets the single selection panel.
				if (question.ans_slot_count > 1)
				{
					SetAnswerPanel(panelMultipleSelection, question, onSubmitAnswersCallback);
				}
				else
				{
					SetAnswerPanel(panelSelection, question, onSubmitAnswersCallback);
				}

				break;
			case "trueFalse":
				SetAnswerPanel(panelSelection, question, onSubmitAnswersCallback);
				break;
			case "fill":
			case "alternate_fill":
				// Fill questions use the dynamic fill-in panel only for the DynaFillIn type id;
				// other fill types use the essay panel.
				if (question.ques_type_id == (int)Question.QuestionType.DynaFillIn)
				{
					SetAnswerPanel(panelDynaFillIn, question, onSubmitAnswersCallback);
				}
				else
				{
					SetAnswerPanel(panelEssay, question, onSubmitAnswersCallback);
				}

				break;
		}
	}

	public void InitAnswerPanelReadingChoice(QuestionChoice question, PanelAnswer.OnSubmitAnswers onSubmitAnswersCallback = null, string[] answers = null)
	{
		// Reading paths pass any earlier answers on to the chosen panel and also switch this view
		// on.
		if (question.IsMultipleChoice())
		{
			SetReadingChoiceAnswerPanel(panelMultipleSelection, onSubmitAnswersCallback, answers);
		}
		else
		{
			SetReadingChoiceAnswerPanel(panelSelection, onSubmitAnswersCallback, answers);
		}
	}

	public void InitAnswerPanelReadingEssay(QuestionFillin question, PanelAnswer.OnSubmitAnswers onSubmitAnswersCallback = null, string[] answers = null)
	{
		SetReadingEssayAnswerPanel(panelEssay, question, onSubmitAnswersCallback, answers);
	}

	public void InitExamAnswerPanelReading(Question question, PanelAnswer.OnSubmitAnswers onSubmitAnswersCallback = null, string[] answers = null)
	{
		switch (question.ques_type_id)
		{
			case (int)Question.QuestionType.DynaChoice:
				var questionChoice = Singleton<QuestionManager>.Instance.GetQuestionChoice(question.q_info_id);
				if (answers != null)
				{
					// Earlier answers are remapped through the cached order kept for this choice
					// question before the panel sees them.
					answers = Singleton<QuestionManager>.Instance.GetCachedAnswerOrder(answers, questionChoice.id);
				}
				InitAnswerPanelReadingChoice(questionChoice, onSubmitAnswersCallback, answers);
				break;
			// Type id 1 picks single or multiple selection by slot count, as InitAnswerPanel does.
			case 1:
				if (question.ans_slot_count > 1)
				{
					SetReadingChoiceAnswerPanel(panelMultipleSelection, onSubmitAnswersCallback, answers);
				}
				else
				{
					SetReadingChoiceAnswerPanel(panelSelection, onSubmitAnswersCallback, answers);
				}
				break;
			case 2:
			case (int)Question.QuestionType.DynaFillIn:
				SetReadingBasicAnswerPanel(panelDynaFillIn, question, onSubmitAnswersCallback, answers);
				break;
			case (int)Question.QuestionType.TrueFalse:
				SetReadingBasicAnswerPanel(panelSelection, question, onSubmitAnswersCallback, answers);
				break;
			case (int)Question.QuestionType.Essay:
				var questionFillin = Singleton<QuestionManager>.Instance.GetQuestionFillIn(question.q_info_id);
				SetReadingEssayAnswerPanel(panelEssay, questionFillin, onSubmitAnswersCallback, answers);
				break;
		}
	}

	public void Hide(bool isDisable = true)
	{
		// Modals inside the fill-in and essay panels close even when isDisable is false and the
		// panels stay as they are.
		DisableAnswerModals();
		if (isDisable)
		{
			DisableAnswerPanels();
		}
		gameObject.SetActive(false);
	}

	public void Show()
	{
		gameObject.SetActive(true);
	}

	private void SetReadingChoiceAnswerPanel(PanelAnswer answerPanel, PanelAnswer.OnSubmitAnswers onSubmitAnswersCallback, string[] answers = null)
	{
		gameObject.SetActive(true);
		answerPanel.gameObject.SetActive(true);
		answerPanel.InitPanelWithQuestionChoice(answers);
		if (onSubmitAnswersCallback != null)
		{
			answerPanel.SetOnSubmitAnswersEvent(onSubmitAnswersCallback);
		}
		_currentAnswerPanel = answerPanel;
	}

	private void SetReadingEssayAnswerPanel(PanelAnswer answerPanel, QuestionFillin question, PanelAnswer.OnSubmitAnswers onSubmitAnswersCallback, string[] answers = null)
	{
		gameObject.SetActive(true);
		answerPanel.gameObject.SetActive(true);
		answerPanel.InitPanelWithQuestionEssay(answers);
		if (onSubmitAnswersCallback != null)
		{
			answerPanel.SetOnSubmitAnswersEvent(onSubmitAnswersCallback);
		}
		_currentAnswerPanel = answerPanel;
	}

	private void SetReadingBasicAnswerPanel(PanelAnswer answerPanel, Question question, PanelAnswer.OnSubmitAnswers onSubmitAnswersCallback, string[] answers = null)
	{
		gameObject.SetActive(true);
		answerPanel.gameObject.SetActive(true);
		answerPanel.InitPanel(question, answers);
		if (onSubmitAnswersCallback != null)
		{
			answerPanel.SetOnSubmitAnswersEvent(onSubmitAnswersCallback);
		}
		_currentAnswerPanel = answerPanel;
	}

	public bool IsOnResumeShowWebview()
	{
		// True when no panel has been chosen yet; otherwise the chosen panel decides.
		return _currentAnswerPanel == null || _currentAnswerPanel.IsOnResumeShowWebview();
	}

	private void SetAnswerPanel(PanelAnswer answerPanel, Question question, PanelAnswer.OnSubmitAnswers onSubmitAnswersCallback)
	{
		// Unlike the reading setters, this one does not switch on the view itself.
		answerPanel.gameObject.SetActive(true);
		// The panel is initialised before the callback is set; a null callback keeps whatever that
		// panel had from before.
		answerPanel.InitPanel(question);
		if (onSubmitAnswersCallback != null)
		{
			answerPanel.SetOnSubmitAnswersEvent(onSubmitAnswersCallback);
		}
		_currentAnswerPanel = answerPanel;
	}

	private void DisableAnswerModals()
	{
		panelDynaFillIn.HideModal();
		panelEssay.HideModal();
	}

	private void DisableAnswerPanels()
	{
		panelSelection.Hide();
		panelMultipleSelection.Hide();
		panelDynaFillIn.Hide();
		panelEssay.Hide();
	}
}
