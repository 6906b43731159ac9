/*
 * Renders a reading passage from the reading's first material. It shows the material content, or
 * in media mode its media explanation formatted by GetExplanationHtml. The template must be loaded
 * by InitTemplate first.
 */
using System.Linq;
using Valderix;
using UnityEngine;

public class RendererQReading : QuestionRenderer 
{
    private const string QReadingAssetRoot = "questions/questionReading";
    private const string FileNameContentTemplate = "questionReadingTemplate.html";
    private const string FileNameReadingCss = "reading_q.css";
    
    private static string _questionTemplateText = "";

    public static void InitTemplate()
    {
        _questionTemplateText =
            FileUtil.GetTextFromFile(FileUtil.GetStreamingAssetPath(WebviewAssetRoot, QReadingAssetRoot, FileNameContentTemplate));
    }
    public static string GenerateHtml(QuestionReading q, bool isShowAnswer = false, bool isMedia = false)
    {
        // Materials come from QuestionManager; First throws if none are saved for this reading.
        var material = q.GetMaterials().First();
        var finalContent = isMedia ? GetExplanationHtml(string.Empty, material.MediaExplanation, true) : material.content;
        var finalHtml = _questionTemplateText.Replace(ReplaceQuestion, finalContent);
        return GetFinalHtml(finalHtml , GetCustomCss());
    }
    
    private static string GetCustomCss()
    {
        return FileUtil.GetTextFromFile(FileUtil.GetStreamingAssetPath(WebviewAssetRoot, QReadingAssetRoot, FileNameReadingCss));
    }
}
