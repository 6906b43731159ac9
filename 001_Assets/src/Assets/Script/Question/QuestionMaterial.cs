/*
 * Models one reading passage ("material") and its sub-questions, built from one of three JSON
 * shapes: regular reading data, exam data or pre-quiz data. Each Update method fills the database
 * fields, registers the sub-questions with QuestionManager and keeps the returned id/type pairs in
 * readingSubQIds. Answer tracking is delegated to a private AnswerHistory that exists only after
 * InitialHistory runs. Every history method except HasAnswerHistory dereferences it directly, so
 * InitialHistory must be called before any of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 題材
/// </summary>
public class QuestionMaterial
{
    #region QuestionMaterial 資料庫欄位

    /// <summary>
    /// 題目ID
    /// </summary>
    public int id { get; set; }

    /// <summary>
    /// 題目ID
    /// </summary>
    public int question_id { get; set; }

    /// <summary>
    /// GCID
    /// </summary>
    public int gamecharacter_id { get; set; }

    /// <summary>
    /// Material 顯示類型
    /// </summary>
    public int material_type { get; set; }

    /// <summary>
    /// 作答順序
    /// </summary>
    public int question_sequential_id { get; set; }

    /// <summary>
    /// 題材內容
    /// </summary>
    public string content { get; set; }

    /// <summary>
    /// 題材的媒體解析
    /// </summary>
    public string MediaExplanation { get; set; }

    /// <summary>
    /// 判斷是否有媒體解答
    /// </summary>
    public bool HasMediaExplanation => !string.IsNullOrEmpty(MediaExplanation);

    /// <summary>
    /// media的URL
    /// </summary>
    public string media_file_url { get; set; }

    #endregion

    /// <summary>
    /// Material type given to pre-quiz materials, whose JSON carries no type.
    /// </summary>
    private const int DefaultMaterialType = 1;

    /// <summary>
    /// Id/type pairs returned by QuestionManager when the sub-questions are saved; InitialHistory
    /// hands these to the history for non-exam materials.
    /// </summary>
    public List<ReadingSubQuestionPair> readingSubQIds;

    public bool isExam = false;
    /// <summary>
    /// Used instead of readingSubQIds when InitialHistory is called with exam set. It starts empty,
    /// so it must be filled before that call.
    /// </summary>
    public List<int> exam_question_ids = new List<int>();
    private AnswerHistory _answerHistory;


    /// <summary>
    /// 從- Json來建構
    /// </summary>
    /// <param name="data"></param>
    public static QuestionMaterial GenerateFromJson(object data)
    {
        // The argument must be a Dictionary<string, object> with "material" and "questions"
        // entries; a missing key makes the indexers below throw.
        var result = new QuestionMaterial();
        result.UpdateFromJson(data as Dictionary<string, object>);
        return result;
    }

    public static QuestionMaterial GenerateFromExamJson(Dictionary<string, object> data)
    {
        var result = new QuestionMaterial();
        result.UpdateFromExamJson(data);
        return result;
    }

    /// <summary>
    /// 更新閱讀題題目
    /// </summary>
    /// <param name="data"></param>
    public void UpdateFromJson(Dictionary<string, object> data)
    {
        // The keys id, question_id, content and media_explanation are required, and only
        // media_explanation may be null. When gamecharacter_id, material_type or
        // question_sequential_id is absent, that field keeps its current value.
        var material = (Dictionary<string, object>) data["material"];
        id = Convert.ToInt32(material["id"]);
        question_id = Convert.ToInt32(material["question_id"]);
        content = material["content"].ToString();
        MediaExplanation = material["media_explanation"]?.ToString();

        if (material.ContainsKey("gamecharacter_id"))
        {
            gamecharacter_id = Convert.ToInt32(material["gamecharacter_id"]);
        }
        if (material.ContainsKey("material_type"))
        {
            material_type = Convert.ToInt32(material["material_type"]);
        }
        if (material.ContainsKey("question_sequential_id"))
        {
            question_sequential_id = Convert.ToInt32(material["question_sequential_id"]);
        }
        
        // Starts as an empty dictionary so the url lookup finds nothing when media_file is absent.
        // The ?. also covers a media_file value of null, since casting null yields null. Both
        // cases leave media_file_url as "".
        var mediaFile = new Dictionary<string, object>();
        if (material.ContainsKey("media_file"))
        {
            mediaFile = (Dictionary<string, object>) material["media_file"];
        }

        object url = null;
        mediaFile?.TryGetValue("url", out url);
        media_file_url = url == null ? "" : url.ToString();

        // Sub-questions come from the sibling "questions" object, not from "material".
        var jsonSubQ = (List<object>) ((Dictionary<string, object>)data["questions"])["sub_questions"];
        readingSubQIds = QuestionManager.Instance.SaveReadingSubQuestions(jsonSubQ, null);
    }

    public void UpdateFromExamJson(Dictionary<string, object> data)
    {
        var renderInfo = (Dictionary<string, object>) data["render_info"];
        id = Convert.ToInt32(data["id"]);
        // Exam JSON has a single id, which is reused for id, question_id and
        // question_sequential_id. gamecharacter_id, material_type and media_file_url are not set
        // here.
        question_id = Convert.ToInt32(data["id"]);
        content = renderInfo["content"].ToString();
        MediaExplanation = renderInfo["media_explanation"]?.ToString();

        question_sequential_id = Convert.ToInt32(data["id"]);

        var jsonSubQ = (List<object>) renderInfo["sub_questions"];
        readingSubQIds = QuestionManager.Instance.SaveExamReadingSubQuestions(jsonSubQ, null);
    }

    public void UpdateFromPreQuizJson(Dictionary<string, object> data, int gcId)
    {
        id = Question.PreQuizQuestionId;
        question_id = Question.PreQuizQuestionId;
        gamecharacter_id = gcId;
        material_type = DefaultMaterialType;
        question_sequential_id = -2;
        content = data["description"].ToString();

        // The pre-quiz questions are read from the "questions" entry whose key is the numeric
        // value of QuestionType.DynaChoice written as a string.
        var allQuestions = (List<object>) ((Dictionary<string, object>) data["questions"])[((int)Question.QuestionType.DynaChoice).ToString()];
        readingSubQIds = QuestionManager.Instance.SaveReadingSubQuestions(allQuestions, null);
    }


    public string[] GetPreQuizResults()
    {
        return _answerHistory.GetPreQuizAnswerResults();
    }

    public void AddAnswerHistory(int qId, int qType, bool isCorrect, string[] answer, bool isAnswerOpen = false)
    {
        _answerHistory.AddAnswerHistory(qId, qType, isCorrect, answer, isAnswerOpen);
    }

    public void AddOrReplaceHistory(ReadingHistory readingHistory)
    {
        _answerHistory.AddOrReplaceHistory(readingHistory);
    }

    public void AddOrReplaceHistories(List<ReadingHistory> rhs)
    {
        // Entries are applied one at a time, in list order.
        foreach (var r in rhs)
        {
            _answerHistory.AddOrReplaceHistory(r);
        }
    }

    public ReadingHistory GetReadingHistory(int qId, int qType)
    {
        // Searches only the list from GetAnsweredReadingHistories and returns null when no entry
        // matches both the id and the type.
        return GetAnsweredReadingHistories().FirstOrDefault(h => h.qId == qId && h.qType == qType);
    }

    public List<ReadingHistory> GetAnsweredReadingHistories()
    {
        return _answerHistory.GetAllAnsweredReadingHistories();
    }

    public List<ReadingSubQuestionPair> GetUnansweredPairs()
    {
        return _answerHistory.GetUnAnsweredQuestionPairs();
    }

    /// <summary>
    /// The only history member that can be called before InitialHistory; it reports whether the
    /// history has been created.
    /// </summary>
    public bool HasAnswerHistory()
    {
        return _answerHistory != null;
    }

    public bool CheckQuestionAnsweredById(int qId)
    {
        return _answerHistory.IsAnswered(qId);
    }

    public string GenerateJsonAnswer(bool isTimeout = false)
    {
        return _answerHistory.GenerateJsonAnswer(isTimeout);
    }

    public void InitialHistory(bool exam = false)
    {
        // Replaces any existing history, so answers recorded before are discarded.
        _answerHistory = new AnswerHistory();
        if (exam)
        {
            _answerHistory.SetExamQuestionIds(exam_question_ids);
        }
        else
        {
            _answerHistory.SetQuestionPairs(readingSubQIds);
        }
    }

    public bool GetAllReadingAnswersCorrect()
    {
        return _answerHistory.GetAllHistoryCorrect();
    }
}

/// <summary>
/// 閱讀題子題的ID與類型
/// </summary>
public class ReadingSubQuestionPair
{
    public int qId;
    public int qType;

    public ReadingSubQuestionPair(int id, int type)
    {
        qId = id;
        qType = type;
    }
}
