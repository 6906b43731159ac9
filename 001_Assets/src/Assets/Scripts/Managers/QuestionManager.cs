/*
 * Keeps in-memory stores of questions and their per-type detail records, filled from API JSON, and
 * turns them into HTML files for display. The Save methods parse regular and exam payloads into a
 * Question plus a choice, basic, fill-in or reading record, and the Question's q_info_id is the id
 * used to find that record again. The Get methods look records up by id, and the render methods
 * build HTML through the renderer classes, mute or unmute background music to match, and write the
 * page to one of two temp file paths. Three pieces of shared state stay null until set up first:
 * the shuffled-selection map, the fetched explanation payload and the exam reading histories.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using CAFU.Assets.Scripts.Managers;
using UniRx.Async;
using I2.Loc;
using JetBrains.Annotations;
using MiniJSON;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

[SuppressMessage("ReSharper", "ConvertIfStatementToSwitchStatement")]
public class QuestionManager : Singleton<QuestionManager>
{
    private const bool ShowAnswer = true;
    /// <summary>
    /// Top-level questions. Each one's q_info_id is matched against the id of a record in the typed
    /// lists below when it is rendered.
    /// </summary>
    public List<Question> savedQuestions = new List<Question>();
    public List<QuestionBasic> savedQuestionBasic = new List<QuestionBasic>();
    public List<QuestionChoice> savedQuestionChoice = new List<QuestionChoice>();
    /// <summary>
    /// FormerlySerializedAs lets Unity load values saved under the old field name, so renaming this
    /// field keeps existing serialized data.
    /// </summary>
    [FormerlySerializedAs("savedQuestionFillin")] public List<QuestionFillin> savedQuestionFillIn = new List<QuestionFillin>();
    public List<QuestionReading> savedQuestionReading = new List<QuestionReading>();
    public List<QuestionMaterial> savedMaterials = new List<QuestionMaterial>();
    public List<QuestionExam> savedQuestionExam = new List<QuestionExam>();
    /// <summary>
    /// Null until InitExamReadingHistories runs. The key is the reading question id, and the list
    /// holds one entry per answered sub-question.
    /// </summary>
    public Dictionary<int, List<ReadingHistory>> examReadingHistories;
    /// <summary>
    /// Set by SavePreQuiz and cleared only by ResetPreQuizData. ClearSavedQuestions leaves it as it
    /// is.
    /// </summary>
    public bool isDoingPreQuiz = false;
    /// <summary>
    /// Maps question id to a map of selection keys to shuffled keys. It is null until
    /// ResetRandomSelectionSeed creates it, and every cache method indexes it directly.
    /// </summary>
    private Dictionary<int, Dictionary<string, string>> _reArrangedSelections;
    /// <summary>
    /// Raw explanation payload from the last GetExplanationByQId call. ShowSavedExplanation and
    /// SavedExplanationHasMediaExplanation read it later.
    /// </summary>
    private Dictionary<string, object> _explanationData;

    #region save from APIResponse

    /// <summary>
    /// Parses one question from jsonDic and returns it in a list. If parsing throws, the error is
    /// logged and an empty list is returned with nothing stored. Sponsor data is applied only when
    /// at least one URL is given.
    /// </summary>
    public List<Question> SaveQuestions(Dictionary<string, object> jsonDic, List<object> sponsorImageUrls = null, bool isShowSponsorTitle = false)
    {
        var questionModelList = new List<Question>();

        try
        {
            questionModelList.Add(Question.FromJson(jsonDic));
            // An empty URL list is skipped so questions without sponsors do not get an empty
            // sponsor string and title flag.
            if (sponsorImageUrls != null && sponsorImageUrls.Count > 0)
                questionModelList = this.ParseSponsorInfo(questionModelList, sponsorImageUrls, isShowSponsorTitle);
            this.savedQuestions.AddRange(questionModelList);
        }
        catch (Exception ex)
        {
            Debug.LogError("SaveQuestionsToLocal:" + ex);
        }

        return questionModelList;
    }

    // Exam sessions return question differently than MH.
    // This method is to adapt to exam sessions
    public Question SaveExamQuestion(Dictionary<string, object> questionData)
    {
        // Throws KeyNotFoundException or InvalidCastException if render_info, type, id or
        // ans_slot_count are missing, because nothing here catches them.
        var renderInfo = (Dictionary<string, object>)questionData["render_info"];
        var quesTypeId = GetExamQType(questionData["type"].ToString());
        // For reading and PDF types the detail record id is the question's own id, and other types
        // take q_info_id from render_info. Example: a reading question with id 42 gets q_info_id
        // 42.
        var question = new Question
        {
            id = int.Parse(questionData["id"].ToString()),
            answer_type = questionData["answer_type"]?.ToString(),
            ans_slot_count = int.Parse(questionData["ans_slot_count"].ToString()),
            ques_type_id = quesTypeId,
            q_info_id = int.Parse(quesTypeId == AppConstant.KQTypeReading || quesTypeId == AppConstant.KQTypePdfQChoice || quesTypeId == AppConstant.KQTypePdfQFillIn
                ? questionData["id"].ToString()
                : renderInfo["q_info_id"].ToString()),
            q_info_table_name = GetExamTableName(questionData["type"].ToString())
        };
        // Fills answer_type only when the payload left it null, so the switch below and later
        // renderers see a default for true/false and choice questions.
        question = ResetTypeForExamQuestion(question);
        switch (question.ques_type_id)
        {
            // Essay questions have no fixed answer, so an empty string is stored.
            case AppConstant.KQTypeEssay:
                question.answer = String.Empty;
                break;
            // Fill-in answers arrive as a structured object and are stored as its JSON text.
            case AppConstant.KQTypeFillin:
                question.answer = Json.Serialize(questionData["answer"]);
                break;
            // Any other type sends a comma-separated string, which is turned into a JSON string
            // array. For example "A,C" becomes ["A","C"].
            default:
                question.answer = ParseExamAnswer(questionData["answer"].ToString());
                break;
        }

        if (question.isPdfQuestion)
            question.PdfUrl = renderInfo["content"].ToString();
        this.savedQuestions.Add(question);
        return question;
    }

    public Question SavePreQuiz(object preQuiz)
    {
        // The pre-quiz question is built for the current user's CurrentGc().id and stored with the
        // other questions, so GetPreQuiz can find it by type.
        var quiz = PreQuiz.GeneratePreQuizQuestion(preQuiz, Singleton<UserManager>.Instance.CurrentGc().id);
        this.savedQuestions.Add(quiz);
        this.isDoingPreQuiz = true;
        return quiz;
    }

    public void ResetPreQuizData()
    {
        // Clears materials, questions, readings and choices, but not basic, fill-in or exam
        // records. Use ClearSavedQuestions to empty every store.
        this.savedMaterials.Clear();
        this.savedQuestions.Clear();
        this.savedQuestionReading.Clear();
        this.savedQuestionChoice.Clear();
        isDoingPreQuiz = false;
    }

    /// <summary>
    /// Each JSON item is parsed on its own. An item that fails is logged and skipped, and the rest
    /// are still saved. When q is given, its answer is copied onto every parsed choice.
    /// </summary>
    public List<QuestionChoice> SaveQuestionChoices(List<object> jsonList, Question q = null)
    {
        var qChoiceModelList = new List<QuestionChoice>();

        foreach (object jObject in jsonList)
        {
            try
            {
                // This builds a one-element list, so AddRange adds exactly one choice per JSON
                // item.
                var newChoice = new List<QuestionChoice> { QuestionChoice.FromJson((Dictionary<string, object>) jObject) };
                var choices = newChoice;
                qChoiceModelList.AddRange(choices);
            }
            catch (Exception ex)
            {
                Debug.LogError(string.Format("SaveQuestionChoicesToSQLite:{0}", ex));
            }
        }

        if (q != null)
            foreach (QuestionChoice qChoiceModel in qChoiceModelList)
                qChoiceModel.answers = q.answer;

        this.savedQuestionChoice.AddRange(qChoiceModelList);

        return qChoiceModelList;
    }

    /// <summary>
    /// Builds the choice straight from render_info, not from FromJson, because exam payloads nest
    /// the fields there. The id is q_info_id, which matches the Question's q_info_id set in
    /// SaveExamQuestion.
    /// </summary>
    public QuestionChoice SaveExamQuestionChoices(Dictionary<string, object> questionObj, Question q = null)
    {
        var qChoice = new QuestionChoice();
        var renderInfo = (Dictionary<string, object>) questionObj["render_info"];
        qChoice.id = int.Parse(renderInfo["q_info_id"].ToString());
        if (q != null) qChoice.answers = q.answer;
        qChoice.content = renderInfo["content"].ToString();
        // Selections are kept as JSON text and parsed again by the renderer.
        qChoice.selections = Json.Serialize(renderInfo["selections"]);
        // Convert.ToBoolean on the string accepts only "True" or "False" (case-insensitive) and
        // throws FormatException on anything else, and no catch surrounds it.
        qChoice.is_dynamic = Convert.ToBoolean(renderInfo["is_dynamic"].ToString());
        qChoice.explanation = renderInfo["explanation"].ToString();
        // A missing key throws, but a null value leaves MediaExplanation null.
        qChoice.MediaExplanation = renderInfo["media_explanation"]?.ToString();
        this.savedQuestionChoice.Add(qChoice);
        return qChoice;
    }

    /// <summary>
    /// Parses a single true/false record. On failure it logs and returns an empty list, and nothing
    /// is stored.
    /// </summary>
    public List<QuestionBasic> SaveQuestionBasic(Dictionary<string, object> jsonDic, Question q = null)
    {
        var qBasicModelList = new List<QuestionBasic>();

        try
        {
            qBasicModelList.Add(QuestionBasic.FromJson(jsonDic));
            if (q != null)
                foreach (QuestionBasic qBasicModel in qBasicModelList)
                    qBasicModel.answers = q.answer;
            this.savedQuestionBasic.AddRange(qBasicModelList);
        }
        catch (Exception ex)
        {
            Debug.LogError("SaveQuestionBasicToSQLite:" + ex);
        }

        return qBasicModelList;
    }

    /// <summary>
    /// Same shape as SaveExamQuestionChoices without selections. Parse errors in render_info are
    /// not caught, because only the list Add is inside the try.
    /// </summary>
    public QuestionBasic SaveExamQuestionBasic(Dictionary<string, object> questionObj, Question q = null)
    {
        var qBasic = new QuestionBasic();
        var renderInfo = (Dictionary<string, object>) questionObj["render_info"];
        qBasic.id = int.Parse(renderInfo["q_info_id"].ToString());
        if (q != null) qBasic.answers = q.answer;
        qBasic.content = renderInfo["content"].ToString();
        qBasic.explanation = renderInfo["explanation"].ToString();
        qBasic.MediaExplanation = renderInfo["media_explanation"]?.ToString();
        try
        {
            this.savedQuestionBasic.Add(qBasic);
        }
        catch (Exception ex)
        {
            Debug.LogError("SaveQuestionBasicToSQLite:" + ex);
        }

        return qBasic;
    }

    /// <summary>
    /// Used for both fill-in and essay types. One record per call, and q's answer is copied in when
    /// given.
    /// </summary>
    public List<QuestionFillin> SaveQuestionFillIn(Dictionary<string, object> jsonDic, Question q = null)
    {
        var qFillinModelList = new List<QuestionFillin>();

        try
        {
            qFillinModelList.Add(QuestionFillin.FromJson(jsonDic));
            if (q != null)
                foreach (QuestionFillin qFillinModel in qFillinModelList)
                    qFillinModel.answers = q.answer;
            this.savedQuestionFillIn.AddRange(qFillinModelList);
        }
        catch (Exception ex)
        {
            Debug.LogError(string.Format("SaveQuestionFillInToSQLite:{0}", ex));
        }

        return qFillinModelList;
    }

    /// <summary>
    /// Exam fill-in/essay record built from render_info. Its id is q_info_id, so
    /// GenerateBasicQuestionHtmlText can find it from the Question.
    /// </summary>
    public QuestionFillin SaveExamQuestionFillIn(Dictionary<string, object> questionObj, Question q = null)
    {
        var qFillin = new QuestionFillin();
        var renderInfo = (Dictionary<string, object>) questionObj["render_info"];
        qFillin.id = int.Parse(renderInfo["q_info_id"].ToString());
        if (q != null) qFillin.answers = q.answer;
        qFillin.content = renderInfo["content"].ToString();
        qFillin.explanation = renderInfo["explanation"].ToString();
        qFillin.MediaExplanation = renderInfo["media_explanation"]?.ToString();
        try
        {
            this.savedQuestionFillIn.Add(qFillin);
        }
        catch (Exception ex)
        {
            Debug.LogError(string.Format("SaveQuestionFillInToSQLite:{0}", ex));
        }

        return qFillin;
    }

    /// <summary>
    /// Parsing is delegated to DeserializeReadingDicFromJson. If it throws, an empty list is
    /// returned and nothing is added.
    /// </summary>
    public List<QuestionReading> SaveQuestionReading(List<object> jsonData)
    {
        var qReadingModelList = new List<QuestionReading>();
        try
        {
            qReadingModelList = QuestionReading.DeserializeReadingDicFromJson(jsonData);
            this.savedQuestionReading.AddRange(qReadingModelList);
        }
        catch (Exception ex)
        {
            Debug.LogError(string.Format("SaveQuestionReadingToSQLite:{0}", ex));
        }

        return qReadingModelList;
    }

    /// <summary>
    /// If deserialization throws, a blank QuestionReading is returned but not stored, so later
    /// GetQuestionReading lookups for that id return null. The q parameter is not read.
    /// </summary>
    public QuestionReading SaveExamQuestionReading(Dictionary<string, object> questionObj, Question q = null)
    {
        var qReadingResult = new QuestionReading();
        try
        {
            qReadingResult = QuestionReading.DeserializeExamReadingDicFromJson(questionObj);
            this.savedQuestionReading.Add(qReadingResult);
        }
        catch (Exception ex)
        {
            Debug.LogError(string.Format("SaveQuestionReadingToSQLite:{0}", ex));
        }

        return qReadingResult;
    }

    /// <summary>
    /// Does not create questions. It only sets PdfUrl on already saved questions whose id matches
    /// the item id, so SaveQuestions must run first. Unmatched ids are ignored.
    /// </summary>
    public void SaveQuestionPdf(List<object> jsonData)
    {
        for (int i = 0; i < jsonData.Count(); i++)
        {
            var data = (Dictionary<string, object>) jsonData[i];
            var saveQuestion = this.savedQuestions.FirstOrDefault(q => q.id == Convert.ToInt32(data["id"]));
            if (saveQuestion != null)
                saveQuestion.PdfUrl = data["file_url"].ToString();
        }
    }

    /// <summary>
    /// Parses the sub-questions of a reading question into the choice and fill-in stores and
    /// returns (id, type) pairs that GetSubQuestionByPairList later resolves. Items with other
    /// ques_type values are skipped without error.
    /// </summary>
    public List<ReadingSubQuestionPair> SaveReadingSubQuestions(List<object> jsonList, Question q = null)
    {
        var pairs = new List<ReadingSubQuestionPair>();

        var choices = new List<QuestionChoice>();
        var fillins = new List<QuestionFillin>();
        for (int i = 0; i < jsonList.Count(); i++)
        {
            try
            {
                var jObject = (Dictionary<string, object>) jsonList[i];
                // An item with no ques_type key is treated as a choice question.
                if (!jObject.ContainsKey("ques_type"))
                {
                    var choice = new List<QuestionChoice> { QuestionChoice.FromJson(jObject) };
                    choices.AddRange(choice);
                    foreach (var qChoice in choice)
                    {
                        pairs.Add(new ReadingSubQuestionPair(qChoice.id, AppConstant.KQTypeChoice));
                    }

                    continue;
                }

                if (jObject["ques_type"].ToString() == AppConstant.KChoice)
                {
                    var newChoice = new List<QuestionChoice> { QuestionChoice.FromJson(jObject) };
                    var subChoice = newChoice;
                    choices.AddRange(subChoice);
                    foreach (var qChoice in subChoice)
                    {
                        pairs.Add(new ReadingSubQuestionPair(qChoice.id, AppConstant.KQTypeChoice));
                    }
                }
                else if (jObject["ques_type"].ToString() == AppConstant.KEssay)
                {
                    var newFillin = new List<QuestionFillin> { QuestionFillin.FromJson(jObject) };
                    var subFillin = newFillin;
                    fillins.AddRange(subFillin);
                    foreach (var qFillin in subFillin)
                    {
                        pairs.Add(new ReadingSubQuestionPair(qFillin.id, AppConstant.KQTypeEssay));
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("SaveQuestionChoicesToSQLite:" + ex);
            }
        }

        // q's answer is applied to the whole batch after the loop, so every sub-choice gets the
        // parent question's answer string.
        if (q != null)
            foreach (QuestionChoice qChoice in choices)
                qChoice.answers = q.answer;

        if (q != null)
            foreach (QuestionFillin qf in fillins)
                qf.answers = q.answer;

        this.savedQuestionChoice.AddRange(choices);
        this.savedQuestionFillIn.AddRange(fillins);
        return pairs;
    }

    /// <summary>
    /// Exam counterpart of SaveReadingSubQuestions. Choice and essay items are built from their raw
    /// fields, using q_info_id as the record id.
    /// </summary>
    public List<ReadingSubQuestionPair> SaveExamReadingSubQuestions(List<object> jsonList, Question q = null)
    {
        var pairs = new List<ReadingSubQuestionPair>();
        var choices = new List<QuestionChoice>();
        var fillins = new List<QuestionFillin>();
        for (int i = 0; i < jsonList.Count(); i++)
        {
            try
            {
                var jObject = (Dictionary<string, object>) jsonList[i];
                if (!jObject.ContainsKey("ques_type"))
                {
                    var choice = new List<QuestionChoice> {QuestionChoice.FromJson(jObject)};
                    choices.AddRange(choice);

                    foreach (var qChoice in choice)
                    {
                        pairs.Add(new ReadingSubQuestionPair(qChoice.id, AppConstant.KQTypeChoice));
                    }

                    continue;
                }

                if (jObject["ques_type"].ToString() == AppConstant.KChoice)
                {
                    // Collects the position of every selection flagged is_answer. For example,
                    // selections at positions A and C with only C flagged give ["C"], serialized
                    // as the answers string. The cast throws if is_answer is missing or not a
                    // bool.
                    var corrects = ((List<object>) jObject["selections"])
                        .Select(s => (Dictionary<string, object>) s)
                        .Where(s => (bool) s["is_answer"])
                        .Select(s => (string) s["position"])
                        .ToList();

                    var qChoice = new QuestionChoice
                    {
                        id = int.Parse(jObject["q_info_id"].ToString()),
                        content = jObject["content"].ToString(),
                        selections = Json.Serialize(jObject["selections"]),
                        explanation = jObject["explanation"].ToString(),
                        is_dynamic = Convert.ToBoolean(jObject["is_dynamic"].ToString()),
                        answers = MiniJSON.Json.Serialize(corrects)
                    };
                    
                    choices.Add(qChoice);
                    pairs.Add(new ReadingSubQuestionPair(qChoice.id, AppConstant.KQTypeChoice));
                }
                else if (jObject["ques_type"].ToString() == AppConstant.KEssay)
                {
                    var qFillin = new QuestionFillin
                    {
                        id = int.Parse(jObject["q_info_id"].ToString()),
                        content = jObject["content"].ToString(),
                        explanation = jObject["explanation"].ToString()
                    };
                    fillins.Add(qFillin);
                    pairs.Add(new ReadingSubQuestionPair(qFillin.id, AppConstant.KQTypeEssay));
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("SaveQuestionChoicesToSQLite:" + ex);
            }
        }

        // When q is passed, its answer replaces the answers computed from the selections above.
        if (q != null)
            foreach (QuestionChoice qChoice in choices)
                qChoice.answers = q.answer;

        if (q != null)
            foreach (QuestionFillin qf in fillins)
                qf.answers = q.answer;

        this.savedQuestionChoice.AddRange(choices);
        this.savedQuestionFillIn.AddRange(fillins);
        return pairs;
    }

    /// <summary>
    /// Materials are appended as given. GetMaterialsByReading filters them by
    /// question_sequential_id.
    /// </summary>
    public void SaveQuestionMaterials(IEnumerable<QuestionMaterial> materials)
    {
        this.savedMaterials.AddRange(materials);
    }

    #endregion

    #region Result of API

    /// <summary>
    /// Each key is a question type id as a string, for example "1", and its value is the list of
    /// records of that type. Convert.ToInt32 throws on a key that is not a number.
    /// </summary>
    public void SaveQuestionInfoModels(Dictionary<string, object> data)
    {
        foreach (string key in data.Keys)
        {
            int qType = Convert.ToInt32(key);
            var questions = (List<object>) data[key];
            switch (qType)
            {
                case AppConstant.KQTypeReading:
                    this.SaveQuestionReading(questions);
                    break;
                case AppConstant.KQTypeChoice:
                    this.SaveQuestionChoices(questions);
                    break;
                case AppConstant.KQTypeTrueFalse:
                    // Only the first record in the list is saved for true/false, fill-in and essay
                    // types.
                    this.SaveQuestionBasic(questions[0] as Dictionary<string, object>);
                    break;
                case AppConstant.KQTypeFillin:
                case AppConstant.KQTypeEssay:
                    this.SaveQuestionFillIn(questions[0] as Dictionary<string, object>);
                    break;
                default:
                    // Unknown positive type ids are handled as PDF question URLs. Zero or negative
                    // ids are ignored.
                    if (qType > 0)
                    {
                        this.SaveQuestionPdf(questions);
                    }

                    break;
            }
        }
    }

    /// <summary>
    /// Sends an exam payload to the matching exam saver, using the type already set on question.
    /// Types without a case, such as PDF, store no detail record.
    /// </summary>
    public void SaveExamQuestionInfoModel(Dictionary<string, object> questionObj, Question question)
    {
        switch (question.ques_type_id)
        {
            case AppConstant.KQTypeReading:
                this.SaveExamQuestionReading(questionObj, question);
                break;
            case AppConstant.KQTypeChoice:
                this.SaveExamQuestionChoices(questionObj, question);
                break;
            case AppConstant.KQTypeTrueFalse:
                this.SaveExamQuestionBasic(questionObj, question);
                break;
            case AppConstant.KQTypeFillin:
            case AppConstant.KQTypeEssay:
                this.SaveExamQuestionFillIn(questionObj, question);
                break;
        }
    }

    /// <summary>
    /// Failures are sent to ErrorManager and logged, and nothing is added, so GetQuestionExam then
    /// returns null for those ids.
    /// </summary>
    public void SaveExamQuestionInfoModels(Question question, List<int> examQuestionIds)
    {
        try
        {
            var questions = QuestionExam.SaveExamQuestions(question, examQuestionIds);
            this.savedQuestionExam.AddRange(questions);
        }
        catch (Exception ex)
        {
            Singleton<ErrorManager>.Instance.ReportExceptionError(ex);
            Debug.LogError("SaveExamQuestionReading:" + ex);
        }
    }

    public List<Question> SaveQuestionTutorialToSqLite()
    {
        // The tutorial question and its choice are created together so that the question's
        // q_info_id finds a choice record when rendered.
        List<Question> questionList = new List<Question>() {Question.GetTutorialQuestion()};
        List<QuestionChoice> qChoiceList = new List<QuestionChoice> {QuestionChoice.GetTutorialQChoice()};
        try
        {
            this.savedQuestions.AddRange(questionList);
            this.savedQuestionChoice.AddRange(qChoiceList);
        }
        catch (Exception ex)
        {
            Debug.LogError("SaveQuestionTutorialToLocal:" + ex);
        }

        return questionList;
    }

    /// <summary>
    /// Known type ids keep the result true. An unknown id counts as supported only if it is
    /// positive, matching the PDF fallback in SaveQuestionInfoModels. An empty dictionary returns
    /// true.
    /// </summary>
    public bool IsQuestionInfoModelsSupported(Dictionary<string, object> data)
    {
        var isSupported = true;

        foreach (string key in data.Keys)
        {
            int qType = Convert.ToInt32(key);
            switch (qType)
            {
                case AppConstant.KQTypeReading:
                case AppConstant.KQTypeChoice:
                case AppConstant.KQTypeFillin:
                case AppConstant.KQTypeTrueFalse:
                case AppConstant.KQTypeEssay:
                case AppConstant.KQTypePdfQChoice:
                case AppConstant.KQTypePdfQFillIn:
                    break;
                default:
                    isSupported = qType > 0;

                    break;
            }
        }

        return isSupported;
    }

    #endregion

    #region Explanation

    [PublicAPI]
    public async UniTask ShowExplanation(Question q, bool isCorrect, bool isMedia)
    {
        await ShowExplanationByQId(q.id, isCorrect, isMedia);
    }

    /// <summary>
    /// _explanationData must already be loaded by GetExplanationByQId, because
    /// ParseExplanationToHtml indexes it directly. Passing true writes the page to the explanation
    /// temp file.
    /// </summary>
    public void ShowSavedExplanation(bool isCorrect, bool isMedia)
    {
        var htmlText = ParseExplanationToHtml(_explanationData, isCorrect, isMedia);
        CheckMuteBgmSound(htmlText);
        ShowQuestionFromHtmlText(htmlText, true);
    }

    [PublicAPI]
    public async UniTask GetExplanationByQId(int qId)
    {
        var request = APIQuestions.Explanation(qId);
        var response = await RequestManager.Instance.DoQueryAsync(request, BestHTTP.HTTPMethods.Post);

        // Overwrites any earlier payload, so the stored explanation is always for the last
        // requested id.
        _explanationData = response.GetJsonData();
    }

    /// <summary>
    /// Fetches first, then renders, because ShowSavedExplanation reads the payload the fetch
    /// stores.
    /// </summary>
    [PublicAPI]
    public async UniTask ShowExplanationByQId(int qId, bool isCorrect, bool isMedia = false)
    {
        await GetExplanationByQId(qId);
        ShowSavedExplanation(isCorrect, isMedia);
    }

    [PublicAPI]
    public PreQuiz GetPreQuiz() => (PreQuiz) this.savedQuestions.FirstOrDefault(q => q is PreQuiz);

    #endregion

    #region Render Question

    [PublicAPI]
    public void RenderQuestion(Question q, bool isAttack = true)
    {
        // The sponsor block goes first and the question markup is appended after it.
        string htmlText = "";

        // Checking of sponsor info is placed in here to avoid multiple sponsor header 
        if (q.HasSponsorInfo())
            htmlText = CreateSponsorBlock(q, htmlText);

        switch (q.ques_type_id)
        {
            case AppConstant.KQTypeChoice:
            case AppConstant.KQtypeSubQList:
            case AppConstant.KQtypeSubQScenario:
            case AppConstant.KQTypeFillin:
            case AppConstant.KQTypeTrueFalse:
            case AppConstant.KQTypeEssay:
                // Subquestion list and scenario types add no markup here, because
                // GenerateBasicQuestionHtmlText has no body for them.
                htmlText += this.GenerateBasicQuestionHtmlText(q, false);
                break;
            case AppConstant.KQTypeReading:
                QuestionReading qReading = this.GetQuestionReading(q.q_info_id);
                htmlText += RendererQReading.GenerateHtml(qReading, false, false);
                break;
            default:
                // Any other type renders only if it is a PDF question. Otherwise the page is empty
                // apart from any sponsor block.
                if (q.isPdfQuestion)
                    htmlText += RendererQPdf.GenerateHtml(q.PdfUrl);
                break;
        }

        // The music state is set from the final HTML before the file is written, so the state
        // matches the page about to be shown.
        CheckMuteBgmSound(htmlText);
        ShowQuestionFromHtmlText(htmlText);
    }

    /// <summary>
    /// Finds the detail record for q by q.q_info_id in the list for its type and passes the flags
    /// on to that type's renderer. If no record matches, null is passed to the renderer.
    /// </summary>
    public string GenerateBasicQuestionHtmlText(Question q, bool isExplanation, bool isShowAnswer = false, bool isCorrect = false, bool isMedia = false)
    {
        var htmlText = "";

        switch (q.ques_type_id)
        {
            case AppConstant.KQTypeChoice:
                var qChoice = this.savedQuestionChoice.FirstOrDefault(qs => qs.id == q.q_info_id);
                htmlText += RendererQChoice.GenerateHtml(qChoice, isExplanation, q, isShowAnswer, isCorrect, false, isMedia);
                break;
            case AppConstant.KQtypeSubQScenario:
            case AppConstant.KQtypeSubQList:
                break;
            case AppConstant.KQTypeFillin:
                var qFillin = this.savedQuestionFillIn.FirstOrDefault(qs => qs.id == q.q_info_id);
                htmlText += RendererQFillin.GenerateHtml(qFillin, isExplanation, isShowAnswer, isCorrect, isMedia);
                break;
            case AppConstant.KQTypeTrueFalse:
                var qBasic = this.savedQuestionBasic.FirstOrDefault(qs => qs.id == q.q_info_id);
                htmlText += RendererQBasic.GenerateHtml(qBasic, isExplanation, isShowAnswer, isCorrect, isMedia);
                break;
            case AppConstant.KQTypeEssay:
                // Essay records live in the fill-in store and use the fill-in renderer.
                var qEssay = this.savedQuestionFillIn.FirstOrDefault(qs => qs.id == q.q_info_id);
                htmlText += RendererQFillin.GenerateHtml(qEssay, isExplanation, isShowAnswer, isCorrect, isMedia);
                break;
            default:
                if (q.isPdfQuestion)
                    htmlText += RendererQPdf.GenerateHtml(q.PdfUrl);
                break;
        }

        return htmlText;
    }

    #endregion

    #region Ramdom Quizzes

    /// <summary>
    /// Joins the URLs with commas and no trailing comma. For example ["a.png","b.png"] gives
    /// "a.png,b.png", and an empty list gives "".
    /// </summary>
    public string GetSponsorString(List<object> sponsorImageUrls)
    {
        var sponsorStrings = "";

        for (int i = 0; i < sponsorImageUrls.Count; i++)
        {
            sponsorStrings += sponsorImageUrls[i].ToString();

            if (i != sponsorImageUrls.Count - 1)
                sponsorStrings += ",";
        }

        return sponsorStrings;
    }

    /// <summary>
    /// Builds the answer sent when time runs out. Exam and reading questions use their model's
    /// timeout JSON, and every other case, including a missing record or a reading with no
    /// materials, returns a single empty string.
    /// </summary>
    public string[] GetTimesUpAnswer(Question q)
    {
        switch (q.ques_type_id)
        {
            case AppConstant.KQTypeExam:
                QuestionExam exam = this.GetQuestionExam(q.q_info_id);
                if (exam != null)
                {
                    return new[] {exam.GenerateExamJsonAnswer(true)};
                }

                break;
            case AppConstant.KQTypeReading:
                var qReading = this.GetQuestionReading(q.q_info_id);
                if (qReading != null)
                {
                    var material = qReading.GetMaterials();
                    if (material.Count > 0)
                    {
                        return new[] {material[0].GenerateJsonAnswer(true)};
                    }
                }

                break;
        }

        return new[] {""};
    }

    /// <summary>
    /// ResetRandomSelectionSeed must run first. Returns null when no order is cached for qId.
    /// </summary>
    public Dictionary<string, string> GetCachedOrder(int qId)
    {
        _reArrangedSelections.TryGetValue(qId, out var value);

        return value;
    }

    /// <summary>
    /// Replaces each answer that appears as a cache key with its mapped value, changing the passed
    /// array in place. With cache {"A":"C"}, ["A","B"] becomes ["C","B"]. With no cache the array
    /// is returned unchanged.
    /// </summary>
    public string[] GetRearrangedAnswerFromCache(string[] answers, int qId)
    {
        var cache = GetCachedOrder(qId);

        if (cache == null)
        {
            return answers;
        }

        for (int i = 0; i < answers.Length; i++)
        {
            var kv = cache.FirstOrDefault(c => c.Key == answers[i]);
            // FirstOrDefault yields a pair with a null Value when nothing matches, so unmatched
            // answers keep their text.
            if (kv.Value != null)
            {
                answers[i] = kv.Value;
            }
        }

        return answers;
    }

    /// <summary>
    /// The reverse of GetRearrangedAnswerFromCache: each answer found among the values is replaced
    /// by its key. With cache {"A":"C"}, ["C"] becomes ["A"]. It also changes the array in place.
    /// </summary>
    public string[] GetCachedAnswerOrder(string[] answers, int qId)
    {
        var cache = GetCachedOrder(qId);
        if (cache == null)
        {
            return answers;
        }

        for (int i = 0; i < answers.Length; i++)
        {
            var kv = cache.FirstOrDefault(c => c.Value == answers[i]);
            if (kv.Value != null)
            {
                answers[i] = kv.Key;
            }
        }

        return answers;
    }

    public void SetCachedOrder(int qId, Dictionary<string, string> cache)
    {
        // Dictionary.Add throws ArgumentException if qId is already cached, so each question's
        // order can be set only once per reset.
        _reArrangedSelections.Add(qId, cache);
    }

    public void ResetRandomSelectionSeed()
    {
        // Replaces the map with an empty one, which drops every cached order.
        _reArrangedSelections = new Dictionary<int, Dictionary<string, string>>();
    }

    #endregion

    #region Rendering

    public void RenderQuestionReadingChoice(QuestionChoice q, bool isExplanation, bool isCorrect)
    {
        // Reading sub-choices always render with the answer shown and the reading-specific
        // renderer flag set, and null is passed in place of the parent question.
        var htmlText = RendererQChoice.GenerateHtml(q, isExplanation, null, true, isCorrect, true);
        CheckMuteBgmSound(htmlText);
        ShowQuestionFromHtmlText(htmlText, isExplanation);
    }

    public void RenderQuestionReadingEssay(QuestionFillin q, bool isExplanation)
    {
        var htmlText = RendererQFillin.GenerateHtml(q, isExplanation);
        CheckMuteBgmSound(htmlText);
        ShowQuestionFromHtmlText(htmlText, isExplanation);
    }

    public void RenderQuestionExamReading(Question q, bool isExplanation, bool isCorrect, bool isMedia)
    {
        // isExplanation is passed both as the explanation flag and as the show-answer flag.
        string htmlText = Singleton<QuestionManager>.Instance.GenerateBasicQuestionHtmlText(q, isExplanation, isExplanation, isCorrect, isMedia);
        CheckMuteBgmSound(htmlText);
        ShowQuestionFromHtmlText(htmlText, isExplanation);
    }

    public void GenerateReadingHtml(Question q, bool isMedia)
    {
        // Always written to the explanation temp path, whatever the caller is showing.
        var htmlText = RendererQReading.GenerateHtml(Singleton<QuestionManager>.Instance.GetQuestionReading(q.q_info_id), true, isMedia);
        CheckMuteBgmSound(htmlText);
        WriteHtmlTextToTmpFile(htmlText, true);
    }

    #endregion

    #region GetExam Question

    public Question GetQuestion(int id)
    {
        return this.savedQuestions.FirstOrDefault(q => q.id == id);
    }

    /// <summary>
    /// Returns the stored question if present. Otherwise it fetches it, and on failure it reports
    /// the error, shows the message in a tip and returns null instead of throwing.
    /// </summary>
    public async UniTask<Question> GetOrFetchQuestion(int id)
    {
        var result = this.savedQuestions.FirstOrDefault(q => q.id == id);
        if (result != null)
            return result;

        try
        {
            return await FetchQuestion(id);
        }
        catch (Exception ex)
        {
            Singleton<ErrorManager>.Instance.ReportExceptionError(ex);
            Singleton<ModalFactory>.Instance.ShowTip(ex.Message, null, null, TextAlignmentOptions.TopLeft);
            return null;
        }
    }

    /// <summary>
    /// The question is saved before its detail record because SaveExamQuestionInfoModel picks the
    /// saver from question.ques_type_id and copies question.answer. Throws if the response has no
    /// question object.
    /// </summary>
    public async UniTask<Question> FetchQuestion(int id)
    {
        var request = APIQuestions.ExamQuestion(id);
        var response = await RequestManager.Instance.DoGetQueryAsync(request);
        
        var questionData = (Dictionary<string, object>) response.GetJsonData()["question"];
        var question = this.SaveExamQuestion(questionData);
        Singleton<QuestionManager>.Instance.SaveExamQuestionInfoModel(questionData, question);
        return question;
    }

    public QuestionReading GetQuestionReading(int id)
    {
        return this.savedQuestionReading.FirstOrDefault(q => q.id == id);
    }

    public QuestionExam GetQuestionExam(int id)
    {
        return this.savedQuestionExam.FirstOrDefault(q => q.id == id);
    }

    public List<QuestionMaterial> GetMaterialsByReading(int id)
    {
        // Returns every material whose question_sequential_id equals id, or an empty list.
        return this.savedMaterials.Where(m => m.question_sequential_id == id).ToList();
    }

    public QuestionChoice GetQuestionChoice(int id)
    {
        return this.savedQuestionChoice.FirstOrDefault(q => q.id == id);
    }

    public QuestionFillin GetQuestionFillIn(int id)
    {
        return this.savedQuestionFillIn.FirstOrDefault(q => q.id == id);
    }

    public QuestionBasic GetQuestionBasic(int id)
    {
        return this.savedQuestionBasic.FirstOrDefault(q => q.id == id);
    }

    #endregion

    #region GetSub Question

    /// <summary>
    /// Resolves pairs through the choice and fill-in stores, keeping their order. Pairs with an
    /// unknown type or no stored record are left out, so the result can be shorter than the input.
    /// </summary>
    public List<object> GetSubQuestionByPairList(IEnumerable<ReadingSubQuestionPair> pairs)
    {
        var subQuestions = new List<object>();

        foreach (var qPair in pairs)
        {
            object q = null;
            switch (qPair.qType)
            {
                case AppConstant.KQTypeChoice:
                    q = Singleton<QuestionManager>.Instance.GetQuestionChoice(qPair.qId);
                    break;
                case AppConstant.KQTypeEssay:
                    q = Singleton<QuestionManager>.Instance.GetQuestionFillIn(qPair.qId);
                    break;
            }

            if (q != null)
            {
                subQuestions.Add(q);
            }
        }

        return subQuestions;
    }

    /// <summary>
    /// Same lookup for a single pair. Returns null for an unknown type or a missing record.
    /// </summary>
    public object GetSubQuestionByPair(ReadingSubQuestionPair pair)
    {
        object q = null;
        switch (pair.qType)
        {
            case AppConstant.KQTypeChoice:
                q = Singleton<QuestionManager>.Instance.GetQuestionChoice(pair.qId);
                break;
            case AppConstant.KQTypeEssay:
                q = Singleton<QuestionManager>.Instance.GetQuestionFillIn(pair.qId);
                break;
        }

        return q;
    }

    /// <summary>
    /// Empties all seven stores. The explanation payload, cached orders, reading histories and
    /// pre-quiz flag are kept.
    /// </summary>
    public void ClearSavedQuestions()
    {
        savedQuestions.Clear();
        savedQuestionBasic.Clear();
        savedQuestionChoice.Clear();
        savedQuestionFillIn.Clear();
        savedQuestionReading.Clear();
        savedQuestionExam.Clear();
        savedMaterials.Clear();
    }

    #endregion

    #region Exam Reading

    public void InitExamReadingHistories()
    {
        // Must be called before UpdateExamReadingHistory or GetReadingHistoryByReadingId. Calling
        // it again discards all earlier histories.
        examReadingHistories = new Dictionary<int, List<ReadingHistory>>();
    }

    /// <summary>
    /// Creates the list for a reading on first use, then appends. Repeated calls for the same qId
    /// add further entries and do not replace old ones.
    /// </summary>
    public void UpdateExamReadingHistory(int readingQId, int type, int qId, bool isCorrect, bool isOpen)
    {
        if (!examReadingHistories.ContainsKey(readingQId))
        {
            examReadingHistories.Add(readingQId, new List<ReadingHistory>());
        }

        var history = new ReadingHistory()
        {
            qId = qId,
            isCorrect = isCorrect,
            isAnswerOpen = isOpen,
            qType = type
        };

        examReadingHistories[readingQId].Add(history);
    }

    public List<ReadingHistory> GetReadingHistoryByReadingId(int id)
    {
        // Indexes directly, so an id with no recorded history throws KeyNotFoundException.
        return examReadingHistories[id];
    }

    #endregion

    #region PrivateMethods

    private static string ParseExamAnswer(string answerString)
    {
        // Splits on commas and quotes each part to form a JSON string array. "A,B" becomes
        // ["A","B"] and an empty string becomes [""].
        var answer = answerString.Split(new[] {','});
        var parsedAnswer = "[";
        for (var i = 0; i < answer.Length; i++)
        {
            parsedAnswer += "\"" + answer[i] + "\"";
            if (i != (answer.Length - 1))
            {
                parsedAnswer += ",";
            }
        }

        parsedAnswer += "]";
        return parsedAnswer;
    }

    /// <summary>
    /// Maps the exam type string to the numeric type id, and any unrecognised string falls back to
    /// the choice type.
    /// </summary>
    private static int GetExamQType(string type)
    {
        switch (type)
        {
            case AppConstant.KChoice:
                return AppConstant.KQTypeChoice;
            case AppConstant.KTrueOrFalse:
                return AppConstant.KQTypeTrueFalse;
            case AppConstant.KFillIn:
                return AppConstant.KQTypeFillin;
            case AppConstant.KEssay:
                return AppConstant.KQTypeEssay;
            case AppConstant.KReading:
                return AppConstant.KQTypeReading;
            case AppConstant.KPdfChoice:
                return AppConstant.KQTypePdfQChoice;
            case AppConstant.KPdfFilling:
                return AppConstant.KQTypePdfQFillIn;
            default:
                return AppConstant.KQTypeChoice;
        }
    }

    /// <summary>
    /// PDF types and unknown strings fall through to "question_choice".
    /// </summary>
    private static string GetExamTableName(string type)
    {
        switch (type)
        {
            case AppConstant.KChoice:
                return "question_choice";
            case AppConstant.KTrueOrFalse:
            case AppConstant.KFillIn:
            case AppConstant.KEssay:
                return "question_basics";
            case AppConstant.KReading:
                return "question_sequentials";
            default:
                return "question_choice";
        }
    }

    /// <summary>
    /// Appends a sponsor div with an optional localized title and one img tag per sponsor URL to
    /// the given HTML and returns the result.
    /// </summary>
    private static string CreateSponsorBlock(Question q, string questionHtmlText)
    {
        questionHtmlText += "<div class='block-sponsor'>";

        if (q.is_show_sponsor_title)
            questionHtmlText += "<span class='text-sponsor'>" + ScriptLocalization.Get("Question/Sponsor") + "</span>";

        questionHtmlText = q.GetSponsorImageUrls().Aggregate(questionHtmlText, (current, sponsorImageUrl) => current + "<img src='" + sponsorImageUrl + "' class='img-sponsor'>");

        questionHtmlText += "</div>";
        return questionHtmlText;
    }


    /// <summary>
    /// Media tags count as sound. An iframe counts too, since it may embed playable media.
    /// </summary>
    private static bool CheckHtmlHasSound(string html)
    {
        return CommonUtil.CheckHasHtmlTag("audio", html)
               || CommonUtil.CheckHasHtmlTag("video", html)
               || CommonUtil.CheckHasHtmlTag("iframe", html);
    }

    private static void CheckMuteBgmSound(string htmlText)
    {
        if (CheckHtmlHasSound(htmlText))
            Singleton<AudioController>.Instance.MuteBgm();
        else
            Singleton<AudioController>.Instance.UnMuteBgm();
    }

    private static void ShowQuestionFromHtmlText(string htmlText, bool isShowAnswer = false)
    {
        WriteHtmlTextToTmpFile(htmlText, isShowAnswer);
    }

    /// <summary>
    /// Overwrites the whole file each time. The flag picks the explanation path or the question
    /// path, and that choice decides which page the content lands in.
    /// </summary>
    private static void WriteHtmlTextToTmpFile(string htmlText, bool isShowAnswer = false)
    {
        File.WriteAllText(isShowAnswer ? PreferenceManager.QExplanationTmpHtmlPath : PreferenceManager.QuestionTmpHtmlPath, htmlText);
    }

    /// <summary>
    /// Every question in the list gets the same comma-joined URL string and title flag. Errors are
    /// logged and the list is returned as it is.
    /// </summary>
    private List<Question> ParseSponsorInfo(List<Question> questions, List<object> sponsorImageUrls, bool isShowSponsorTitle)
    {
        try
        {
            string sponsorString = this.GetSponsorString(sponsorImageUrls);
            foreach (Question question1 in questions)
            {
                question1.sponsor_image_urls = sponsorString;
                question1.is_show_sponsor_title = isShowSponsorTitle;
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Failed To Parse Sponsor Info: " + ex.Message);
        }

        return questions;
    }

    private static Question ResetTypeForExamQuestion(Question question)
    {
        // An answer_type given by the payload is kept. Defaults are set only for true/false and
        // choice, and other types stay null.
        if (question.answer_type != null)
            return question;

        switch (question.ques_type_id)
        {
            case AppConstant.KQTypeTrueFalse:
                question.answer_type = "trueFalse";
                break;
            case AppConstant.KQTypeChoice:
                question.answer_type = "alphabet";
                break;
        }

        return question;
    }

    /// <summary>
    /// partial_name selects the renderer and local holds the record fields. Choice explanations
    /// nest their record under choice_q. An unrecognised name yields an empty page.
    /// </summary>
    private static string ParseExplanationToHtml(Dictionary<string, object> data, bool isCorrect, bool isMedia)
    {
        var htmlText = "";
        var questionTypeString = data["partial_name"].ToString();
        var payload = (Dictionary<string, object>) data["local"];
        switch (questionTypeString)
        {
            case AppConstant.KPdfQuestion:
                htmlText = RendererQPdf.GenerateHtml(payload["file_url"].ToString());
                break;
            case AppConstant.KChoiceQuestion:
                htmlText = RendererQChoice.GenerateHtml(QuestionChoice.NewFromExplanation((Dictionary<string, object>) payload["choice_q"]), true, null, true, isCorrect, false,
                    isMedia);
                break;
            case AppConstant.KTrueOrFalse:
                htmlText = RendererQBasic.GenerateHtml(QuestionBasic.NewFromExplanation(payload), true, true, isCorrect, isMedia);
                break;
            case AppConstant.KFillInQuestion:
                htmlText = RendererQFillin.GenerateHtml(QuestionFillin.NewFromExplanation(payload), true, true, isCorrect, isMedia);
                break;
            case AppConstant.KEssay:
                // Essay explanations call the fill-in parser with its extra flag set to true and
                // pass false for the show-answer argument.
                htmlText = RendererQFillin.GenerateHtml(QuestionFillin.NewFromExplanation(payload, true), true, false, isCorrect, isMedia);
                break;
            case AppConstant.KReadingQuestion:
                htmlText = RendererQReading.GenerateHtml(QuestionReading.NewFromExplanation(payload), true, isMedia);
                break;
        }

        return htmlText;
    }

    #endregion

    /// <summary>
    /// Returns false when no explanation has been fetched. Otherwise it rebuilds the record the
    /// same way ParseExplanationToHtml does and reads its HasMediaExplanation flag. PDF and unknown
    /// types return false.
    /// </summary>
    public bool SavedExplanationHasMediaExplanation()
    {
        if (_explanationData == null)
        {
            return false;
        }

        var questionTypeString = _explanationData["partial_name"].ToString();
        var payload = (Dictionary<string, object>) _explanationData["local"];
        switch (questionTypeString)
        {
            case AppConstant.KPdfQuestion:
                return false;
            case AppConstant.KChoiceQuestion:
                return QuestionChoice.NewFromExplanation((Dictionary<string, object>) payload["choice_q"]).HasMediaExplanation;
            case AppConstant.KTrueOrFalse:
                return QuestionBasic.NewFromExplanation(payload).HasMediaExplanation;
            case AppConstant.KFillInQuestion:
                return QuestionFillin.NewFromExplanation(payload).HasMediaExplanation;
            case AppConstant.KEssay:
                return QuestionFillin.NewFromExplanation(payload, true).HasMediaExplanation;
            case AppConstant.KReadingQuestion:
                return QuestionReading.NewFromExplanation(payload).HasMediaExplanation;
            default:
                return false;
        }
    }
}
