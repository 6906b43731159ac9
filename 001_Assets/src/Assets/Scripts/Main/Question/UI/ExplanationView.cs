/*
 * Shows an essay question's explanation in an embedded web view. ShowEssayExplanation opens the
 * frame with a loading modal and has QuestionManager produce the explanation for the question id.
 * It then builds a new web view over explanationBody that points at the local temporary HTML path,
 * and loads it. Close hides that web view and the frame.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using CSharpFunctionalExtensions;
using I2.Loc;
using UniRx.Async;
using UnityEngine.Assertions;
using UnityEngine.Serialization;

public class ExplanationView : Singleton<ExplanationView> {
  [FormerlySerializedAs("webviewObject")]
  public WebViewObj webviewObj;

  public GameObject frameExplanation;
  public GameObject explanationBody;

  WebviewBuilder _webviewBuilder;

  public Button btnClose;

  private void Start() {
    btnClose.onClick.AddListener(Close);
  }

  /// <summary>
  /// Any exception from rendering or loading is reported for the question id and shown as an error
  /// tip, and the frame is left open.
  /// </summary>
  public async UniTask ShowEssayExplanation(int qId) {
    Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes);
    frameExplanation.SetActive(true);
    
    try {
      await Singleton<QuestionManager>.Instance.ShowExplanationByQId(qId, true);
      await LoadQuestionFromLocal(PreferenceManager.QExplanationTmpHtmlPath);
      
    } catch (Exception e) {
      Singleton<ErrorReportManager>.Instance.SubmitLoadQuestionErrorReport(qId);
      QuestionView.ShowQuestionErrorTip(qId, e);
    }
  }

  public void Close() {
    webviewObj.HideWebView();
    frameExplanation.SetActive(false);
  }

  async UniTask LoadQuestionFromLocal(string filePath) {
    var url = UrlUtil.GetLocalFileUrl(filePath);
    _webviewBuilder = new WebviewBuilder()
      .TargetObject(explanationBody);

    _webviewBuilder.Url(url);
    
    // Replaces the inspector-assigned webviewObj, so Close hides the most recently built view.
    webviewObj = _webviewBuilder.Build();
    
    Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes);
    QuestionRenderer.PrepareWebAssets();
    await webviewObj.Load();
  }
}
