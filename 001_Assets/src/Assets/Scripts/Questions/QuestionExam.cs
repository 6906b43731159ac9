/*
 * Tracks one exam: the ids of its questions and an AnswerHistory that records start and end times,
 * answers and graded results for each question. InitialHistory must run before any method that
 * touches answerHistory. When the exam ends, GenerateExamJsonAnswer fills every unanswered
 * question with a placeholder answer and then serializes the history. Every exam built here uses
 * the fixed id -99999 and the name "exam".
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using dalteto.copilot.v2.service;

public class QuestionExam
{
    public List<int> questionIds = new List<int>();
    public int id { get; set; }
    public string name { get; set; }
    private const int ExamId = -99999;
    private const string ExamName = "exam";
    
    public AnswerHistory answerHistory;

    public static QuestionExam GenerateExam()
    {
        return new QuestionExam {
            id = ExamId,
            name = ExamName
        };
    }

    /// <summary>
    /// Creates a fresh history seeded with the current questionIds, so questionIds must already be
    /// assigned. Calling it again discards the recorded answers.
    /// </summary>
    public void InitialHistory()
    {
        answerHistory = new AnswerHistory();
        answerHistory.SetExamQuestionIds(questionIds);
    }
   
    /// <summary>
    /// Returns a one-element list holding a new exam whose questionIds is the given list itself,
    /// not a copy.
    /// </summary>
    public static IEnumerable<QuestionExam> SaveExamQuestions(Question question, List<int> examQuestionIds)
    {
        List<QuestionExam> results = new List<QuestionExam>();
        QuestionExam exam = GenerateExam();
        exam.questionIds = examQuestionIds;
        results.Add(exam);

        return results;
    }

    public void StartExamQuestion(int qId)
    {
        answerHistory.StartExamQuestion(qId);
    }

    public void EndExamQuestion(int qId)
    {
        answerHistory.EndExamQuestion(qId);
    }

    public void SubmitExamAnswer(int qid, IEnumerable<string> answers)
    {
        // Every submission, including the placeholder ones, unmutes the background music.
        Singleton<AudioController>.Instance.UnMuteBgm();
        answerHistory.AddExamAnswerHistory(qid, answers);
    }

    public void UpdateExamResult(ExamResult examResult)
    {
        answerHistory.UpdateExamAnswerResult(examResult.questionResults);
    }

    public bool GetQuestionAnswerIsCorrect(int qId)
    {
        return answerHistory.GetExamAnswerIsCorrect(qId);
    }
    
    public string GenerateExamJsonAnswer(bool isTimeout)
    {
        // For example, with 10 questions and 7 answered, three placeholder answers are submitted
        // before serializing, so the output covers every question.
        if (GetAnsweredExamQIds().Count < questionIds.Count)
        {
            GenerateVoidAnswers(isTimeout);
        }
        return answerHistory.GenerateExamJsonAnswer(isTimeout);
    }
    
    /// <summary>
    /// Return exam questions that have been answered
    /// </summary>
    public List<int> GetAnsweredExamQIds()
    {
        return answerHistory.GetAnsweredExamQuestionIds();
    }
    
    /// <summary>
    /// Subtracts the answered count from the exam's full question count, assuming answered ids are
    /// a subset of questionIds.
    /// </summary>
    public int GetUnansweredCount()
    {
        return questionIds.Count - answerHistory.GetAnsweredExamQuestionIds().Count;
    }

    public string[] GetExamQuestionAnswers(int qId)
    {
        return answerHistory.GetExamAnswers(qId);
    }

    public IEnumerable<int> GetUnAnsweredIDs()
    {
        return (answerHistory.GetUnAnsweredQuestionIds());
    }
    
    private void GenerateVoidAnswers(bool isTimeout)
    {
        var unansweredQIds = answerHistory.GetUnAnsweredQuestionIds();

        foreach (var qId in unansweredQIds)
        {
            // The placeholder is "TIMEOUT" when time ran out and "NO_ANSWERS" otherwise.
            SubmitExamAnswer(qId, new[] { isTimeout ? "TIMEOUT" : "NO_ANSWERS"});
        }
    }
}
