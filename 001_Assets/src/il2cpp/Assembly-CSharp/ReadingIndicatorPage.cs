/*
 * Fills a page of question indicators from a queue of questions, numbering them from a start count
 * and attaching click callbacks. Call InitPage or InitExamPage, then AddQuestion for each
 * question, then GenerateIndicators, which pairs the i-th queued question with the i-th indicator.
 * Int entries become exam questions and ReadingSubQuestionPair entries become reading questions.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ReadingIndicatorPage : MonoBehaviour
{
	public List<ReadingIndicatorItem> indicators;

	/// <summary>
	/// Entries are either int ids or ReadingSubQuestionPair values, and their order decides which
	/// indicator slot each one fills.
	/// </summary>
	private readonly List<object> _questions = new List<object>();

	private int _startCount = 1;

	private ReadingIndicatorPage.OnIndicatorClickListener _indicatorOnclickListener;

	private ReadingIndicatorPage.OnExamIndicatorClickListener _examIndicatorOnclickListener;

	private QuestionView _questionView;

	public void InitPage(int startCount, OnIndicatorClickListener listener)
	{
		_startCount = startCount;
		_indicatorOnclickListener = listener;
	}

	public void InitExamPage(int startCount, OnExamIndicatorClickListener listener)
	{
		_startCount = startCount;
		_examIndicatorOnclickListener = listener;
	}

	public void AddQuestion(object question)
	{
		_questions.Add(question);
	}

	public void DeselectIndicators()
	{
		indicators.ForEach(delegate(ReadingIndicatorItem i)
		{
			i.Deselect();
		});
	}

	public void IndicatorsIsClickable(bool isClickable)
	{
		indicators.ForEach(delegate(ReadingIndicatorItem i)
		{
			i.SetClickable(isClickable);
		});
	}

	public ReadingIndicatorItem GetIndicatorById(int qId, int qType)
	{
		// Returns null when no indicator matches both values.
		return indicators.FirstOrDefault((ReadingIndicatorItem i) => i.questionPair.qId == qId && i.questionPair.qType == qType);
	}

	public ReadingIndicatorItem GetIndicatorById(int qId)
	{
		return indicators.FirstOrDefault((ReadingIndicatorItem i) => i.questionId == qId);
	}

	public void GenerateIndicators()
	{
		// There must be at least as many indicators as queued questions, or indexing throws
		// ArgumentOutOfRangeException; with startCount 5, the entry at index 2 is labelled 7.
		for (int i = 0; i < _questions.Count; i++)
		{
			if (_questions[i] is int)
			{
				int qId = (int)_questions[i];
				indicators[i].SetExamQuestion(qId, _startCount + i, _examIndicatorOnclickListener);
			}
			if (_questions[i] is ReadingSubQuestionPair)
			{
				indicators[i].SetQuestion((ReadingSubQuestionPair)_questions[i], _startCount + i, _indicatorOnclickListener);
			}
		}
	}

	public void SetAllIndicatorUnanswered()
	{
		foreach (ReadingIndicatorItem indicator in indicators)
		{
			indicator.SetIsUnAnswered();
		}
	}

	public delegate void OnExamIndicatorClickListener(int qid);

	public delegate void OnIndicatorClickListener(ReadingSubQuestionPair pair);
}
