/*
 * Builds an exam summary from a deserialized server dictionary: the totals, the rate and the
 * detail flag, plus one QuestionResult for each entry of "questions", keyed by the question id as
 * a string. Reading questions are recognized by a "sub_questions" list, and they also feed
 * QuestionManager's reading history. That history is reset at the start of the constructor, before
 * any update to it.
 */
using System;
using System.Collections.Generic;

public class ExamResult {
	public int money;
	public int correctCount;
	public int questionCount;
	public List<QuestionResult> questionResults;
	public bool showDetail;
	public float correctRate;

	public ExamResult(Dictionary<string, object> data) {
		Singleton<QuestionManager>.Instance.InitExamReadingHistories();
		money = Convert.ToInt32(data["money"]);
		correctCount = Convert.ToInt32(data["correct_count"]);
		questionCount = Convert.ToInt32(data["question_count"]);
		showDetail = Convert.ToBoolean(data["show_detail"]);
		correctRate = Convert.ToSingle(data["correct_rate"]);

		questionResults = new List<QuestionResult>();
		var questions = (Dictionary<string, object>) data["questions"];

		foreach (var question in questions) {
			var result = (Dictionary<string, object>) question.Value;
			var questionResult = new QuestionResult {
				questionId = int.Parse(question.Key)
			};

			if (result.ContainsKey("sub_questions")) {
				//Reading question
				questionResult.isCorrect = CheckReadingCorrect(result, questionResult.questionId);
			}
			else {
				// A null "correct" marks the question as pending rather than wrong; otherwise any
				// nonzero number counts as correct.
				if (result["correct"] == null) {
					questionResult.isPending = true;
				}
				else {
					questionResult.isCorrect = Convert.ToInt32(result["correct"]) != 0;
				}
			}

			questionResults.Add(questionResult);
		}
	}

	/// <summary>
	/// Each sub-question is recorded in the reading history. Only a "correct" value whose text is
	/// exactly "False" makes the whole question incorrect; a null value raises the hasSubmitted
	/// flag and leaves the question counted as correct.
	/// </summary>
	private static bool CheckReadingCorrect(Dictionary<string, object> result, int questionId) {
		var allCorrect = true;

		var subQuestions = (List<object>) result["sub_questions"];
		foreach (Dictionary<string, object> qResult in subQuestions) {
			var hasSubmitted = false;
			var isCorrect = false;
			var qInfoID = int.Parse(qResult["q_info_id"].ToString());
			// Any type other than "essay" is recorded as DynaChoice.
			var qType = qResult["ques_type"].ToString() == "essay" ? (int)Question.QuestionType.Essay : (int)Question.QuestionType.DynaChoice;
			if (qResult["correct"] == null) {
				hasSubmitted = true;
			}
			else if (qResult["correct"].ToString() == "False") {
				allCorrect = false;
			}
			else {
				isCorrect = true;
			}

			Singleton<QuestionManager>.Instance.UpdateExamReadingHistory(questionId, qType, qInfoID, isCorrect,
				hasSubmitted);
		}

		return allCorrect;
	}
}
