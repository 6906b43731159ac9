/*
 * Renders a choice question to HTML. GenerateHtml fills the question template with the
 * multiple-choice hint, the content and one copy of the selection template per option. In
 * explanation mode it adds the study-mode hint and the explanation, then wraps everything with
 * GetFinalHtml and the choice CSS. Both templates are static and must be loaded by InitTemplate
 * first.
 */
using System.Linq;
using I2.Loc;
using Valderix;
using UnityEngine;

public class RendererQChoice : QuestionRenderer
{
    // 靜態欄位
    private const string QChoiceAssetRoot = "questions/questionChoice";
    private const string FileNameContentTemplate = "questionTemplate.html";
    private const string FileNameSelectionTemplate = "choiceTemplate.html";
    private const string FileNameChoiceCss = "choice_q.css";
    
    // 引擎內替換欄位
    private const string ReplaceMultipleHint = "<!--REPLACE_Q_MULTI_HINT-->";
    private const string ReplaceShowAnsHint = "<!--REPLACE_SHOW_ANS_HINT-->";
    private const string ReplaceSelections = "<!--REPLACE_S-->";
    private const string ReplaceChoiceOrder = "<!--REPLACE_CO-->";
    private const string ReplaceChoiceContent = "<!--REPLACE_CC-->";
    private const string ReplaceCorrectSelection = "<!--CORRECT_ANS_CLASS-->";
    private const string CssCorrectSelection = "correct-selection";
    private const string CssMultiChoiceHint = "choiceQMultiHint";
    
    private static string _questionTemplateText = "";
    private static string _selectionTemplateText = "";

    public static void InitTemplate()
    {
        var fileQc = FileUtil.GetStreamingAssetPath(WebviewAssetRoot, QChoiceAssetRoot, FileNameContentTemplate);
        var fileSel = FileUtil.GetStreamingAssetPath(WebviewAssetRoot, QChoiceAssetRoot, FileNameSelectionTemplate);
        _questionTemplateText = FileUtil.GetTextFromFile(fileQc);
        _selectionTemplateText = FileUtil.GetTextFromFile(fileSel);
    }
    
    /// <summary>
    /// 將選擇題渲染成完整的HTML
    /// </summary>
    /// <param name="qc">傳入的題目</param>
    /// <param name="isExplanation">是否顯示解答</param>
    /// <param name="q">解說的Q，不一定有</param>
    /// <param name="isShowAnswer">是否要顯示正確的選項</param>
    /// <param name="isCorrect">動態題組的正確性</param>
    /// <param name="isReading">是否為動態題組</param>
    /// <param name="isMedia">是否顯示媒體解說</param>
    /// <returns></returns>
    public static string GenerateHtml(QuestionChoice qc, bool isExplanation, Question q = null, bool isShowAnswer = false, bool isCorrect = false, bool isReading = false, bool isMedia = false)
    {
        // Media mode skips the hint, content and selections, so only the explanation marker is
        // filled.
        var finalText = _questionTemplateText;

        if (!isMedia)
        {
            finalText = RenderMultipleChoiceHtmlHint(_questionTemplateText, q, qc);
            finalText = finalText.Replace(ReplaceQuestion, qc.content);
            // A selection is highlighted only when isShowAnswer and isExplanation are both set and
            // it is an answer, and GetSelectionHtml also requires IsShowCorrectAnswer. Example: in
            // study mode with isCorrect false, even the right option stays plain.
            var selectionHtml = qc.GetSelections().Aggregate("", (current, s) => current + GetSelectionHtml(s.position, s.content,
                                                                    isShowAnswer & isExplanation && s.isAnswer, isCorrect));
            
            finalText = finalText.Replace(ReplaceSelections, selectionHtml);
        }

        if (isExplanation)
        {
            if (!isMedia)
            {
                finalText = RenderShowAnsHintHtml(finalText, isReading, isCorrect);
            }
            var expText = isMedia ? qc.MediaExplanation : qc.explanation;
            // Correct options are shown by highlighting, so an empty answer is passed and no
            // answer section is added.
            finalText = finalText.Replace(ReplaceExplanation, GetExplanationHtml("", expText, isMedia, isCorrect));
        }

        return GetFinalHtml(finalText, GetCustomCss());
    }

    private static string GetSelectionHtml(string selectionOrder, string selectionHtmlText, bool isAnswer = false, bool isCorrect = false)
    {
        // Options that are not highlighted keep the CORRECT_ANS_CLASS marker.
        var result = _selectionTemplateText.Replace(ReplaceChoiceOrder, selectionOrder);
        if (isAnswer && IsShowCorrectAnswer(isCorrect))
        {
            result = result.Replace(ReplaceCorrectSelection, CssCorrectSelection);
        }

        return result.Replace(ReplaceChoiceContent, selectionHtmlText);
    }

    private static string GetCustomCss()
    {
        return FileUtil.GetTextFromFile(FileUtil.GetStreamingAssetPath(WebviewAssetRoot, QChoiceAssetRoot, FileNameChoiceCss));
    }

    private static string RenderMultipleChoiceHtmlHint(string qTemplateText, Question q, QuestionChoice qc)
    {
        var result = qTemplateText;
        // When q is given, it decides the case: more than one answer slot means multiple choice.
        // Otherwise qc.IsMultipleChoice decides. In the single-choice case the hint marker is left
        // and its container gets the "hide" class.
        if(q == null ? qc.IsMultipleChoice() : q.ans_slot_count > 1)
        {
            
            result = result.Replace(ReplaceMultipleHint, ScriptLocalization.Get("Room/Question/MultipleChoiceHint"));
            result = result.Replace("<!--SHOW_HIDE_CLASS-->", CssMultiChoiceHint);
        }
        else
        {
            result = result.Replace("<!--SHOW_HIDE_CLASS-->", "hide");
        }

        return result;
    }

    private static string RenderShowAnsHintHtml(string qTemplateText, bool isReading, bool isCorrect)
    {
        // Returns the text unchanged, leaving the marker, outside study mode or when already
        // correct. Otherwise it inserts the hint, using the "all" wording for reading groups.
        if (!IsStudyMode() | isCorrect)
        {
            return qTemplateText;
        }

        return qTemplateText.Replace(ReplaceShowAnsHint, GetShowAnswerHintHtml(isReading ? ScriptLocalization.Get("Question/Answer/NeedCorrectAll") : ScriptLocalization.Get("Question/Answer/NeedCorrect")));
    }
}
