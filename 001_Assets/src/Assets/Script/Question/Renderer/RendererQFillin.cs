/*
 * Renders a fill-in question like the basic renderer. The template is loaded once by InitTemplate,
 * and the content is inserted unless in media mode. In explanation mode the explanation and an
 * optional answer are added, then GetFinalHtml wraps the result with the fill-in CSS.
 */
using Valderix;
using UnityEngine;

public class RendererQFillin : QuestionRenderer {
    private static string _questionTemplateText = "";
    private const string QFillInAssetRoot = "questions/questionFillin";
    private const string FileNameContentTemplate = "questionFillinTemplate.html";
    private const string FileNameFillInCss = "fillin_q.css";

    public static void InitTemplate()
    {
        _questionTemplateText =
            FileUtil.GetTextFromFile(FileUtil.GetStreamingAssetPath(WebviewAssetRoot, QFillInAssetRoot, FileNameContentTemplate));
    }

    public static string GenerateHtml(QuestionFillin q, bool isExplanation, bool isShowAnswer = false, bool isCorrect = false, bool isMedia = false)
    {
        var finalText = isMedia ? _questionTemplateText : _questionTemplateText.Replace(ReplaceQuestion, q.content);

        if (isExplanation)
        {
            var expText = isMedia ? q.MediaExplanation : q.explanation;
            finalText = finalText.Replace(ReplaceExplanation,
                GetExplanationHtml(isShowAnswer ? Question.GetAnswerHtml(q.answers, true, -1) : string.Empty , expText , isMedia, isCorrect));
        }

        return GetFinalHtml(finalText, GetCustomCss());
    }

    private static string GetCustomCss()
    {
        return FileUtil.GetTextFromFile(FileUtil.GetStreamingAssetPath(WebviewAssetRoot, QFillInAssetRoot,FileNameFillInCss));
    }
}
