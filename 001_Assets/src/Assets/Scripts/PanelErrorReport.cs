/*
 * Runs a modal error-report form for the question currently shown by QuestionView. Show resets the
 * toggles and text, and a submit click flows through CheckBeforeSummit, GetErrorTypeIds and
 * ErrorReportManager. The _canHide flag blocks Hide from the moment a submission starts until it
 * succeeds or fails. On success, ShowReportedModal shows a confirmation for two seconds and then
 * closes the form. Hide calls the registered hide callback only when Show was told a web view was
 * visible.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UniRx.Async;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class PanelErrorReport : MonoBehaviour
{
    private const int TypeDisplayError = 1;
    private const int TypeQuestionError = 2;
    private const int TypeAnswerError = 3;
    private const int TypeOtherError = 4;
    private const float ModalShowTime = 2f;

    public GameObject panelReport;
    [FormerlySerializedAs("modalReportSubmited")]
    public GameObject modalReportSubmitted;
    public Button btnBackground;
    public Button btnSubmitReport;
    public TextToggleButton txtToggleDisplayError;
    public TextToggleButton txtToggleQuestionError;
    public TextToggleButton txtToggleAnswerError;
    public TextToggleButton txtToggleOther;
    public InputField ifContent;

    /// <summary>
    /// Cleared while a submission is in flight so that background clicks cannot close the form. It
    /// is set again on success, on failure and by InitToggles.
    /// </summary>
    private bool _canHide = true;
    private bool _isWebViewShowing = true;

    private UnityAction _onReportHide;

    private void Start()
    {
        CheckAssert();
        AddListeners();
    }

    public void Show(bool isWebViewShowing)
    {
        _isWebViewShowing = isWebViewShowing;
        gameObject.SetActive(true);
        ShowPanelReport();
        // InitToggles runs on every Show, so a report left unfinished earlier does not carry over.
        InitToggles();
    }

    public void Hide()
    {
        if (!_canHide)
        {
            return;
        }

        gameObject.SetActive(false);

        // The callback is skipped when Show(false) was used, even if one is registered.
        if ((_onReportHide != null) && _isWebViewShowing)
        {
            _onReportHide();
        }
    }

    public void ShowPanelReport()
    {
        panelReport.SetActive(true);
    }

    public void HiedPanelReport()
    {
        panelReport.SetActive(false);
    }

    public async void ShowReportedModal()
    {
        modalReportSubmitted.SetActive(true);
        await UniTask.Delay(TimeSpan.FromSeconds(ModalShowTime));
        modalReportSubmitted.SetActive(false);
        // _canHide must be restored before Hide, or Hide would return without closing the form.
        _canHide = true;
        Hide();
    }

    public void SetOnReportHide(UnityAction action)
    {
        _onReportHide = action;
    }

    private void AddListeners()
    {
        btnBackground.onClick.AddListener(Hide);

        btnSubmitReport.onClick.AddListener(SubmitReport);
    }

    private async void SubmitReport()
    {
        if (!CheckBeforeSummit())
        {
            return;
        }

        // The type ids and question id are read before the panel is hidden and the await starts,
        // so they reflect what was on screen at the click.
        int[] errorTypeIds = GetErrorTypeIds();
        int questionId = Singleton<QuestionView>.Instance.GetCurrentQuestion().id;
        HiedPanelReport();
        _canHide = false;

        try
        {
            await Singleton<ErrorReportManager>.Instance.SubmitErrorReport(questionId, errorTypeIds, ifContent.text);
            ShowReportedModal();
        }
        catch (Exception ex)
        {
            // Hiding is re-enabled before the tip is shown, because Hide is passed to the tip and
            // would otherwise do nothing.
            _canHide = true;
            Singleton<ModalFactory>.Instance.ShowTip(ex.Message, Hide);
        }
    }

    private void InitToggles()
    {
        txtToggleDisplayError.isOn = false;
        txtToggleQuestionError.isOn = false;
        txtToggleAnswerError.isOn = false;
        txtToggleOther.isOn = false;
        ifContent.text = "";
        _canHide = true;
    }

    private bool CheckBeforeSummit()
    {
        // The type check runs first, so if no type is chosen and the text is empty, only the type
        // message appears.
        if (!IsAnythingTogged())
        {
            Singleton<ModalFactory>.Instance.ShowTip(ScriptLocalization.Get("Question/ReportTypeNeeded"));
            return false;
        }

        if (IsContentFulfilled())
        {
            return true;
        }

        Singleton<ModalFactory>.Instance.ShowTip(ScriptLocalization.Get("Question/ReportReasonNeeded"));
        return false;
    }

    private bool IsContentFulfilled()
    {
        // Whitespace counts as empty: "  " trims to "" and fails the check.
        return !string.IsNullOrEmpty(ifContent.text.Trim());
    }

    private bool IsAnythingTogged()
    {
        return txtToggleDisplayError.isOn ||
               txtToggleQuestionError.isOn ||
               txtToggleAnswerError.isOn ||
               txtToggleOther.isOn;
    }

    private int[] GetErrorTypeIds()
    {
        // Ids are added in a fixed order whatever the click order. With display and other on, the
        // result is [1, 4].
        List<int> ids = new List<int>();

        if (txtToggleDisplayError.isOn)
        {
            ids.Add(TypeDisplayError);
        }

        if (txtToggleQuestionError.isOn)
        {
            ids.Add(TypeQuestionError);
        }

        if (txtToggleAnswerError.isOn)
        {
            ids.Add(TypeAnswerError);
        }

        if (txtToggleOther.isOn)
        {
            ids.Add(TypeOtherError);
        }

        return ids.ToArray();
    }

    private static void CheckAssert()
    {
    }
}
