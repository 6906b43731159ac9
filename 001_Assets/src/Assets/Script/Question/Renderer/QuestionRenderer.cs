/*
 * Base for the per-type HTML renderers that feed a webview. InitAllQuestionTemplates deletes older
 * files from persistent storage and loads the shared base template and each subclass template into
 * static strings. PrepareWebAssets copies the script and style libraries from streaming assets to
 * persistent storage, writing the server host into two scripts. Subclasses fill their template by
 * replacing marker comments, then pass it to GetFinalHtml, which wraps it in the base page.
 * Templates start empty, so InitAllQuestionTemplates must run before any GenerateHtml.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Valderix;
using UnityEngine;
using I2.Loc;

public abstract class QuestionRenderer
{
    /// <summary>
    /// Shared base page; set by InitAllQuestionTemplates and read by GetFinalHtml.
    /// </summary>
    protected static string _baseTemplateText = "";
    public const string WebviewHtmlLoadedMsg = "htmlLoaded";
    public const string TempFileQuestionHtml = "question.html";
    public const string TempFileExplanationHtml = "explanation.html";
    
    // 基礎的lib
    private const string OldLibJquery = "jquery-2.1.4.min.js";
    private const string LibJquery = "jquery-3.5.1.min.js";
    private const string LibLodash = "lodash.core.js";
    private const string LibPdf = "pdf.js";
    private const string LibPdfWorker = "pdf.worker.js";
    private const string LibListener = "listener.js";
    private const string LibWiris = "wiris.js";
    private const string LibLazyLoad = "lazyload.js";
    
    private const string BaseTemplateHtml = "baseTemplate.html";
    private const string BaseCss = "base_style.css";
    private const string BaseJs = "base_script.js";
    
    // 資料夾名稱
    protected const string WebviewAssetRoot = "webview";
    protected const string LibsRoot = "libs";
    protected const string QuestionAssetRoot = "questions";
    
    /// <summary>
    /// Marker in wiris.js and base_script.js that PrepareWebAssets replaces with the quoted server
    /// host.
    /// </summary>
    protected const string ReplaceWirisHost = "/*--REPLACE_WIRIS_HOST--*/";
    /// <summary>
    /// Q需要替換與原文本或kaTeX相同的字串
    /// </summary>
    protected const string ReplaceQuestion = "<!--REPLACE_Q-->";
    /// <summary>
    /// 解析的HTML相關字串
    /// </summary>
    protected const string ReplaceExplanation = "<!--REPLACE_EXPLANATION-->";
    
    // 內容頁面置換會需要的字串
    protected const string YieldBody = "<!--YIELD_BODY-->";
    /// <summary>
    /// Together with YieldBody and YieldCss, this is a base-template marker that GetFinalHtml
    /// replaces with per-type content.
    /// </summary>
    protected const string YieldJs = "/*--YIELD_JS*/";
    protected const string YieldCss = "//YIELD_CSS";
    
    

    public static void InitAllQuestionTemplates()
    {
        // 清除舊檔案(開發期間移除)
        FileUtil.DeletePersistentFile(TempFileQuestionHtml);
        FileUtil.DeletePersistentFile(TempFileExplanationHtml);
        FileUtil.DeletePersistentFile("sample.html");
        FileUtil.DeletePersistentFile("script.js");
        FileUtil.DeletePersistentFile("style.css");
        FileUtil.DeletePersistentFile(BaseTemplateHtml);
        FileUtil.DeletePersistentFile(BaseCss);
        FileUtil.DeletePersistentFile(BaseJs);
        FileUtil.DeletePersistentFile(OldLibJquery);
        
        // 將需要替換HTML的內容讀取到 static 變數
        _baseTemplateText =
            FileUtil.GetTextFromFile(FileUtil.GetStreamingAssetPath(WebviewAssetRoot, QuestionAssetRoot, BaseTemplateHtml));
        // Each subclass loads its own static template, so a new renderer type needs its
        // InitTemplate call added here.
        RendererQChoice.InitTemplate();
        RendererQBasic.InitTemplate();
        RendererQFillin.InitTemplate();
        RendererQPdf.InitTemplate();
        RendererQReading.InitTemplate();
    }

    /// <summary>
    /// An empty customCss or customJs leaves its marker in the page. ReplaceSrcData runs last, over
    /// the whole assembled page.
    /// </summary>
    protected static string GetFinalHtml(string questionHtml, string customCss = "", string customJs = "")
    {
        // HTML
        var html = _baseTemplateText.Replace(YieldBody, questionHtml);

        // CSS
        if (customCss != "")
        {
            html = html.Replace(YieldCss, customCss);
        }

        // JS
        if (customJs != "")
        {
            html = html.Replace(YieldJs, customJs);  
        }

        html = ReplaceSrcData(html);

        return html;
    }

    protected static string GetExplanationHtml(string answer, string explanation, bool isMedia, bool isCorrect = false)
    {
        // Adds an explanation heading unless in media mode, then either the explanation or a
        // localized "not provided" note. An answer section follows only when answer is non-empty
        // and not in media mode. Example: answer "B", study mode, isCorrect false: the heading and
        // explanation are shown, then the need-correct hint instead of "B".
        var result = isMedia ? string.Empty : "<h3 class='explanation-text'>" + I2.Loc.ScriptLocalization.Get("Question/Explanation") + ":</h3>";
        var content = string.IsNullOrEmpty(explanation)
            ? "<span class='text-gray'>" + ScriptLocalization.Get(isMedia ? "Question/MediaExplanation/NotProvided" : "Question/Explanation/NotProvided") + "</span>"
            : explanation;
        result += $"<div class='explanationContent'>{content}</div>";

        if (string.IsNullOrEmpty(answer) | isMedia)
        {
            return result;
        }
        result += "<h3 class='explanation-text'>" + I2.Loc.ScriptLocalization.Get("Question/Answer") + ":</h3>";
        var ansContent = IsShowCorrectAnswer(isCorrect) ? answer : GetShowAnswerHintHtml(ScriptLocalization.Get("Question/Answer/NeedCorrect"));
        result += $"<div class='explanationContent'>{ansContent}</div>";
        return result;
    }

    protected static string GetShowAnswerHintHtml(string hintText)
    {
        return $"<span class='text-gray highlight-red'>{hintText}</span><br>" +
               $"<span class='text-gray text-small'>" + I2.Loc.ScriptLocalization.Get("Question/Answer/FindAnswer") + "</span>";
    }

    protected static bool IsStudyMode()
    {
        return MissionCenter.Instance.CurrentMissionMode() == "study";
    }

    /// <summary>
    /// No ongoing mission gives true, and so does mode "default". Mode "study" gives isCorrect. Any
    /// other mode gives false.
    /// </summary>
    protected static bool IsShowCorrectAnswer(bool isCorrect = false)
    {
        if (!MissionCenter.Instance.HasOnGoingMission())
        {
            return true;
        }

        var mode = MissionCenter.Instance.CurrentMissionMode();

        if (mode == "default")
        {
            return true;
        }

        return mode == "study" && isCorrect;
    }
    
    /// <summary>
    /// Most libraries are copied only when CopyIfNewer decides to. wiris.js is copied and then
    /// overwritten with host-injected text, so it is rewritten on every call. base_script.js is
    /// never copied; it is always rewritten from the source text with the host injected.
    /// </summary>
    public static void PrepareWebAssets()
    {
        var jqSrc = FileUtil.GetStreamingAssetPath(WebviewAssetRoot, LibsRoot, LibJquery);
        var jqDest = FileUtil.GetPersistentDataPath(LibJquery);
        FileUtil.CopyIfNewer(jqSrc, jqDest);
        
        var loSrc = FileUtil.GetStreamingAssetPath(WebviewAssetRoot, LibsRoot, LibLodash);
        var loDest = FileUtil.GetPersistentDataPath(LibLodash);
        FileUtil.CopyIfNewer(loSrc, loDest);
        
        var pdfSrc = FileUtil.GetStreamingAssetPath(WebviewAssetRoot, LibsRoot, LibPdf);
        var pdfDest = FileUtil.GetPersistentDataPath(LibPdf);
        FileUtil.CopyIfNewer(pdfSrc, pdfDest);
        
        var wirisSrc = FileUtil.GetStreamingAssetPath(WebviewAssetRoot, LibsRoot, LibWiris);
        var wirisDest = FileUtil.GetPersistentDataPath(LibWiris);
        FileUtil.CopyIfNewer(wirisSrc, wirisDest);
        var wirisText = FileUtil.GetTextFromFile(wirisSrc);
        wirisText = wirisText.Replace(ReplaceWirisHost, "'" + ServerDef.Host + "'");
        FileUtil.WriteTextToFile(wirisDest, wirisText);
        
        var pdfWorkerSrc = FileUtil.GetStreamingAssetPath(WebviewAssetRoot, LibsRoot, LibPdfWorker);
        var pdfWorkerDest = FileUtil.GetPersistentDataPath(LibPdfWorker);
        FileUtil.CopyIfNewer(pdfWorkerSrc, pdfWorkerDest);

        var llSrc = FileUtil.GetStreamingAssetPath(WebviewAssetRoot, LibsRoot, LibLazyLoad);
        var llDest = FileUtil.GetPersistentDataPath(LibLazyLoad);
        FileUtil.CopyIfNewer(llSrc, llDest);
        
        var ListenerSrc = FileUtil.GetStreamingAssetPath(WebviewAssetRoot, LibsRoot, LibListener);
        var ListenerDest = FileUtil.GetPersistentDataPath(LibListener);
        FileUtil.CopyIfNewer(ListenerSrc, ListenerDest);


        var baseCssSrc = FileUtil.GetStreamingAssetPath(WebviewAssetRoot, QuestionAssetRoot, BaseCss);
        var baseCssDest = FileUtil.GetPersistentDataPath(BaseCss);
        FileUtil.CopyIfNewer(baseCssSrc, baseCssDest);

        var jsText =
            FileUtil.GetTextFromFile(Path.Combine(Application.streamingAssetsPath,
                $"webview/{QuestionAssetRoot}/{BaseJs}"));
        string baseJsDest = FileUtil.GetPersistentDataPath(BaseJs);

        jsText = jsText.Replace(ReplaceWirisHost, $"'{ServerDef.Host}'" );

        FileUtil.WriteTextToFile(baseJsDest, jsText);
    }

    /// <summary>
    /// 將img的src改為data-original 供lazyload使用
    /// </summary>
    public static string ReplaceSrcData(string html)
    {
        // The lazy match runs from "<img" to the first "src" in the tag and renames that
        // attribute. Example: <img class="a" src="x.png"> becomes <img class="a"
        // data-original="x.png">. Because "." excludes newlines, a tag split across lines is not
        // matched.
        return Regex.Replace(html, "(<img.+?)(src)(.*?>)", "$1data-original$3");
    }
}
