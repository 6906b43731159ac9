/*
 * Builds the page for a PDF question. The template is used unchanged. The PDF URL goes into the
 * per-type script, and GetFinalHtml places that script in the base JS marker along with the PDF
 * CSS.
 */
using Valderix;
using UnityEngine;

public class RendererQPdf : QuestionRenderer {
    private const string QPdfAssetRoot = "questions/questionPdf";
    private const string FileNameContentTemplate = "questionPdfTemplate.html";
    private const string FileNamePdfCss = "pdf_q.css";
    private const string FileNamePdfJs = "pdf_q.js";
    private const string ReplacePdfUrl = "//YIELD_PDF_URL";
    
    private static string _questionTemplateText = "";
    
    public static void InitTemplate()
    {
        _questionTemplateText =
            FileUtil.GetTextFromFile(FileUtil.GetStreamingAssetPath(WebviewAssetRoot, QPdfAssetRoot, FileNameContentTemplate));
    }

    public static string GenerateHtml(string pdfUrl)
    {
        return GetFinalHtml(_questionTemplateText, GetCustomCss(), GetCustomJs(pdfUrl));
    }

    private static string GetCustomCss()
    {
        return FileUtil.GetTextFromFile(FileUtil.GetStreamingAssetPath(WebviewAssetRoot, QPdfAssetRoot,FileNamePdfCss));
    }
    
    private static string GetCustomJs(string pdfUrl)
    {
        // The URL replaces the script marker verbatim, with no quoting or escaping, and the script
        // file is read again on every call.
        return FileUtil.GetTextFromFile(FileUtil.GetStreamingAssetPath(WebviewAssetRoot, QPdfAssetRoot, FileNamePdfJs)).Replace(ReplacePdfUrl, pdfUrl);
    }
}
