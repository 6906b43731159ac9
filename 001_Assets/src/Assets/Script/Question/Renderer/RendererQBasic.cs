/*
 * Renders a basic question to HTML. The template is loaded once by InitTemplate. The question
 * content is inserted, and in explanation mode the explanation block is added. The result is
 * wrapped by GetFinalHtml with the basic-question CSS.
 */
using System;
using Valderix;
using UnityEngine;

public class RendererQBasic : QuestionRenderer 
{
    private static string _questionTemplateText = "";
    private const string QBasicAssetRoot = "questions/questionBasic";
    private const string QBasicTemplateHtml = "questionBasicTemplate.html";
    private const string BasicCss = "basic_q.css";
    
    
    public static void InitTemplate()
    {
        _questionTemplateText =
            FileUtil.GetTextFromFile(FileUtil.GetStreamingAssetPath(WebviewAssetRoot, QBasicAssetRoot, QBasicTemplateHtml));
    }
    
    public static string GenerateHtml(
        QuestionBasic q, 
        bool isExplanation, 
        bool isShowAnswer = false,
        bool isCorrect = false, 
        bool isMedia = false)
    {
        // Media mode skips the content, so the question marker stays in the template.
        var finalText = isMedia ? _questionTemplateText : _questionTemplateText.Replace(ReplaceQuestion, q.content);

        if (isExplanation)
        {
            var expText = isMedia ? q.MediaExplanation : q.explanation;
            finalText = finalText.Replace(ReplaceExplanation,
                GetExplanationHtml(isShowAnswer ? Question.GetAnswerHtml(q.answers , false , q.id) : "", expText, isMedia, isCorrect));
        }

        return GetFinalHtml(finalText, GetCustomCss());
    }

    private static string GetCustomCss()
    {
        // The CSS is read from disk on every call.
        return FileUtil.GetTextFromFile(FileUtil.GetStreamingAssetPath(WebviewAssetRoot, QBasicAssetRoot, BasicCss));
    }
    
}
