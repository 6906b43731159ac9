/*
 * Base class for answer panels. Subclasses build their buttons or fields from a question and
 * report answers through a single replaceable submit callback, with isTemp passed along as given.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public abstract class PanelAnswer : MonoBehaviour
{
	public AnswerPanelButtons selections;
    
	public delegate void OnSubmitAnswers(string[] answers, bool isTemp=false);
	public event OnSubmitAnswers OnSubmitAnswersCallback;

	public abstract void InitPanel(Question question, string[] answers = null);
	public abstract bool IsOnResumeShowWebview();
	
	/// <summary>
	/// Default no-ops; panels that handle reading choice or essay questions override these.
	/// </summary>
	public virtual void InitPanelWithQuestionChoice(string[] answers = null){}
	public virtual void InitPanelWithQuestionEssay(string[] answers = null){}

	protected IEnumerable<Button> GetSelectionButtons()
	{
		// Null when no button holder is assigned.
		return selections != null ? selections.GetSelectionButtons() : null;
	}
	
	protected void EmitOnSubmitAnswers(string[] answers, bool isTemp = false)
	{
		OnSubmitAnswersCallback?.Invoke(answers, isTemp);
	}

	protected OnSubmitAnswers GetOnSubmitAnswersCallback()
	{
		return OnSubmitAnswersCallback;
	}

	public void SetOnSubmitAnswersEvent(OnSubmitAnswers onSubmitAnswersEvent)
	{
		OnSubmitAnswersCallback = null;
		OnSubmitAnswersCallback += onSubmitAnswersEvent;
	}

	public virtual void Hide()
	{
		gameObject.SetActive(false);
    }

	public virtual void Show()
	{   
		gameObject.SetActive(true);
	}
}
