/*
 * Describes a question record and the helpers shared across question kinds. It maps type strings
 * to QuestionType values and builds records from parsed JSON or from fixed values for the tutorial
 * and the exam. It also splits sponsor image URLs and renders answer strings as HTML. Answer
 * rendering takes two forms: a flat list, optionally relabelled through the QuestionManager's
 * cached display order so it matches shuffled choices, or a nested list where each entry's
 * alternates follow in parentheses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SimpleJSON;
using MiniJSON;

public class Question
{
    public const int TutorialQuestionId = -2;
    public const int PreQuizQuestionId = -3;

    public int id { get; set; }
    public string status { get; set; }
    public int course_id { get; set; }
    public int difficulty_id { get; set; }
    public int level { get; set; }
    public int maker_gc_id { get; set; }
    public int media_type { get; set; }
    public int publisher_id { get; set; }
    public int book_volume_id { get; set; }
    public int section_id { get; set; }
    public string serial_number { get; set; }
    public string q_info_table_name { get; set; }
    public int q_info_id { get; set; }
    public int ques_topic_id { get; set; }
    public int ques_type_id { get; set; }
    public int total_count { get; set; }
    public int ans_slot_count { get; set; }
    public float average_square_time { get; set; }
    public float average_time { get; set; }
    public string title { get; set; }
    public string description { get; set; }
    public string answer { get; set; }
    public string answer_type { get; set; }
    public string PdfUrl { get; set; }
    public string sponsor_image_urls { get; set; }
    public bool is_show_sponsor_title { get; set; }
    /// <summary>
    /// Only the PDF types have positive ids (PdfChoice 1, PdfFillIn 2). Every other QuestionType is
    /// negative.
    /// </summary>
    public bool isPdfQuestion { get => ques_type_id > 0; }
    public const string ExplanationQTypeQuestionChoice = "choice_question";
    public const string ExplanationQTypePdf = "pdf_question";
    public const string ExplanationQTypeTrueFalse = "true_or_false";
    public const string ExplanationQTypeFillIn = "fill_in_question";
    public const string ExplanationQTypeEssay = "essay";
    public const string ExplanationQTypeSpellingBees = "spelling_bee_question";
    public const string ExplanationQTypeReading = "reading_question";
    public const string QInfoTableSpellingBees = "spelling_questions";
    public const string QInfoTableQuestionBasic = "question_basics";
    public const string QInfoTableQuestionChoice = "question_choice";
    public const string QInfoTableQuestionSequence = "question_sequentials";
    public const string QInfoTableQuestionReading = "question_reading";
    public const string QInfoTableGo = "question_gos";
    public const string AnswerTypeFill = "fill";
    public const string AnswerTypeAlternateFill = "alternate_fill";//ALTERNATE FILL
    public const string AnswerTypeAlphabet = "alphabet";
    public const string AnswerTypeNumber = "number";
    public const string AnswerTypeTrueFalse = "trueFalse";
    public const string ReplaceShowHideClass = "<!--SHOW_HIDE_CLASS-->";
    public const string HideClass = "hide";
    public bool isExam { get; set; }
    public string[] answerStrArray { get; set; }
    public int mission_mode { get; set; }

    public List<string> examQuestionIds = new List<string>();
    private const int NoQuestion = -1;
    public const int ExamQInfoId = -99999; // Const exam ID, qInfoId

    /// <summary>
    /// Unknown or unsupported strings throw InvalidOperationException rather than returning a
    /// default type.
    /// </summary>
    public static QuestionType QuestionTypeFromString(string type)
    {
        switch (type)
        {
            case "pdf_choice":
                return QuestionType.PdfChoice;
            case "pdf_fill_in":
                return QuestionType.PdfFillIn;
            case "choice":
                return QuestionType.DynaChoice;
            case ExplanationQTypeTrueFalse:
                return QuestionType.TrueFalse;
            case ExplanationQTypeEssay:
                return QuestionType.Essay;
            case "fill_in":
                return QuestionType.DynaFillIn;
            case "reading":
                return QuestionType.Reading;
            default:
                throw new InvalidOperationException("Question type " + type + " is not a valid type (or not supported)");
        }
    }

    /// <summary>
    /// Without optional answers, the flat renderer is used. Its default qid of -1 equals
    /// NoQuestion, which skips the cached-order lookup and shows positions as stored.
    /// </summary>
    public static string GetAnswerHtml(string answers, bool hasOptionalAnswers = false, int qid = -1)
    {
        if (!hasOptionalAnswers)
        {
            return GetAnsHtmlWithoutOptAns(answers, qid);
        }
        else
        {
            return GetAnsHtmlWithOptAns(answers);
        }
    }

    public static Question GetTutorialQuestion() {
        return new Question {
            id = TutorialQuestionId,
            answer_type = Question.AnswerTypeAlphabet,
            ans_slot_count = 1,
            ques_type_id = (int)QuestionType.DynaChoice,
            q_info_table_name = QInfoTableQuestionChoice,
            q_info_id = TutorialQuestionId
        };
    }

    public static Question FromJson(Dictionary<string, object> jsonData)
    {
        return new Question
        {
            id = System.Convert.ToInt32(jsonData["id"]),
            status = jsonData["status"].ToString(),
            course_id = jsonData["course_id"] != null ? System.Convert.ToInt32(jsonData["course_id"]) : -1,
            difficulty_id = System.Convert.ToInt32(jsonData["difficulty_id"]),
            level = System.Convert.ToInt32(jsonData["level"]),
            maker_gc_id = System.Convert.ToInt32(jsonData["maker_gc_id"]),
            media_type = System.Convert.ToInt32(jsonData["media_type"]),
            publisher_id = System.Convert.ToInt32(jsonData["publisher_id"]),
            book_volume_id = System.Convert.ToInt32(jsonData["book_volume_id"]),
            section_id = System.Convert.ToInt32(jsonData["section_id"]),
            serial_number = jsonData["serial_number"].ToString(),
            q_info_table_name = jsonData["q_info_table_name"]?.ToString(),
            q_info_id = jsonData["q_info_id"] != null ? System.Convert.ToInt32(jsonData["q_info_id"]) : -1,
            ques_topic_id = System.Convert.ToInt32(jsonData["ques_topic_id"]),
            ques_type_id = System.Convert.ToInt32(jsonData["ques_type_id"]),
            total_count = System.Convert.ToInt32(jsonData["total_count"]),
            ans_slot_count = System.Convert.ToInt32(jsonData["ans_slot_count"]),
            average_square_time = System.Convert.ToSingle(jsonData["average_square_time"]),
            average_time = System.Convert.ToSingle(jsonData["average_time"]),
            title = jsonData["title"].ToString(),
            description = jsonData["description"].ToString(),
            answer_type = jsonData["answer_type"].ToString(),
        };
    }

    /// <summary>
    /// ques_type_id and q_info_id both use -99999, the same value as QuestionType.Exam.
    /// </summary>
    public static Question GenerateExamQuestion(List<object> sponsorImageUrls = null, bool isShowSponsorTitle = false)
    {
        return new Question {
            ques_type_id = ExamQInfoId,
            isExam = true,
            q_info_id = ExamQInfoId,
            sponsor_image_urls = Singleton<QuestionManager>.Instance.GetSponsorString(sponsorImageUrls),
            is_show_sponsor_title = isShowSponsorTitle,
        };
    }

    public enum QuestionType
    {
        PdfChoice = 1,
        PdfFillIn = 2,
        DynaChoice = -10000,
        SpellingBees = -10001,
        Sequential = -10002,
        TrueFalse = -10003,
        Go = -10004,
        DynaFillIn = -10005,
        GoChoice = -10006,
        Reading = -10007,
        Cloz = -10008,
        GoTutorial = -10009,
        Essay = -10010,
        Exam = ExamQInfoId,
    }

    public bool HasSponsorInfo()
    {
        return !string.IsNullOrEmpty(sponsor_image_urls);
    }

    public IEnumerable<string> GetSponsorImageUrls()
    {
        // Returns null when no sponsor string is set. Otherwise it returns the comma-separated
        // parts without trimming.
        return sponsor_image_urls?.Split(',');
    }

    /// <summary>
    /// Expects a JSON array of arrays. A list with more than one entry becomes an ordered HTML
    /// list; a single entry becomes one span. Inside an entry, the first string is the main answer
    /// and any others follow in parentheses. For example, [["x"]] gives &lt;span
    /// class='answer-text'&gt;x&lt;/span&gt;, and [["a","b"],["c"]] gives two list items, the first
    /// showing a then (b).
    /// </summary>
    private static string GetAnsHtmlWithOptAns(string answers)
    {
        string resultText = "";
        if (string.IsNullOrEmpty(answers))
            return resultText;
        var ansObj = JSON.Parse(answers);
        var ansJsonArr = ansObj.AsArray;
        resultText += ansJsonArr.Count > 1 ? "<br><div><ol>" : "<span class='answer-text'>";
        for (int idx = 0; idx < ansJsonArr.Count; idx++)
        {
            if (ansJsonArr.Count > 1)
                resultText += "<li><span class='answer-text'>";
            var currAns = ansJsonArr[idx].AsArray;
            for (int j = 0; j < currAns.Count; j++)
            {
                if (currAns.Count > 1 && j == 1)
                    resultText += " (";
                resultText += (string)currAns[j] + (j == currAns.Count - 1 ? "" : ", ");
                if (currAns.Count > 1 && j == currAns.Count - 1)
                    resultText += ")";
            }
            if (ansJsonArr.Count > 1)
                resultText += "</span></li>";
            else
                resultText += idx == ansJsonArr.Count - 1 ? "" : ", ";
        }
        resultText += ansJsonArr.Count > 1 ? "</ol></div>" : "</span>" ;

        return resultText;
    }

    /// <summary>
    /// Expects a flat JSON array of answer positions and trims each one. When the question has a
    /// cached order, each original position is replaced by the label the player saw. For example,
    /// with {A:C, B:A, C:B}, the stored answer "A" is shown as "B".
    /// </summary>
    private static string GetAnsHtmlWithoutOptAns(string answers, int qid)
    {
        string resultText = "<span class='answer-text'>";
        List<object> ansJsonArr = Json.Deserialize(answers) as List<object>;
        var holdingArr = new string[ansJsonArr.Count];
        var order = qid == NoQuestion ? null : Singleton<QuestionManager>.Instance.GetCachedOrder(qid);
        for (var i = 0; i < ansJsonArr.Count; i++)
        {
            holdingArr[i] = order != null ?
                order.FirstOrDefault(c => c.Value == ansJsonArr[i].ToString().Trim()).Key :
                ansJsonArr[i].ToString().Trim();
        }
        // Ordinal sorting compares characters by code, so the result does not depend on the
        // current culture.
        Array.Sort(holdingArr, StringComparer.Ordinal);
        //Sort to ABCD, let prefixed showed before non-prefixed
        for (int idx=0;idx< holdingArr.Length;idx++)
        {
            resultText += (string)holdingArr[idx] + (idx == holdingArr.Length - 1 ? "" : ", ");
        }
        resultText += "</span>";
        return resultText;
    }
}
