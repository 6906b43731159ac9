/*
 * Drives a map panel with two play-mode controls: a save-energy switch drawn as a scrollbar knob,
 * and a holiday-mode button that can only turn the mode on. Before each slide-in, the holiday
 * state is fetched from the server and the button is hidden if the mode is already on. Turning
 * holiday mode on asks for confirmation, posts to the server and updates the local game character.
 * A server error is shown through a localized hint keyed by the response's data field.
 */
using System;
using Valderix;
using Valderix.AnalyticsEvents;
using Valderix.Exceptions;
using BestHTTP;
using UnityEngine;
using UnityEngine.UI;
using UniRx.Async;

public class ModeSwitch : SlideDownPanel
{
    public Scrollbar scrollSaveEnergy;
    public RectTransform barFrame;
    public RectTransform knobSaveEnergy;
    public Button btnSaveEnergy;
    public Button btnHoliday;
    
    private const string HolidayHint = "Map/UserInfo/ModeSwitch/Hint/Holiday";
    /// <summary>
    /// The knob is a square whose side is this fraction of the frame width. For example, a 200-wide
    /// frame gives an 80 by 80 knob.
    /// </summary>
    private const float KnobSizeRatio = 0.4f;
    
    private bool _enableHolidayMode;

    private void Start()
    {
        init();
        RefreshComponents();
        BindEvents();
    }

    protected override async UniTask BeforePanelSlidedIn()
    {
        await FetchHolidayInfo();
    }

    protected override bool IsMapPanel()
    {
        return true;
    }

    public override void TogglePanel()
    {
        base.TogglePanel();
        if (IsPanelHidden)
        {
            OnMapBackReceiver();
        }
    }
    
    private void RefreshComponents()
    {
        Rect frameRect = barFrame.rect;
        Vector2 knobSize = new Vector2(frameRect.width * KnobSizeRatio, frameRect.width * KnobSizeRatio);
        knobSaveEnergy.sizeDelta = knobSize;
        // The scrollbar is pushed fully to 1 when save-energy mode is on and to 0 when it is off.
        scrollSaveEnergy.value = Singleton<AttackManager>.Instance.IsSaveEnergyModeEnable() ? 1 : 0;
    }

    private void BindEvents()
    {
        btnSaveEnergy.onClick.AddListener(ToggleSaveEnergy);
        btnHoliday.onClick.AddListener(()=>Singleton<ModalFactory>.Instance.ShowConfirm(Modal.ConfirmType.YesNo,
            I2.Loc.ScriptLocalization.Get(HolidayHint), ToggleHoliday));
    }

    private void ToggleSaveEnergy()
    {
        // Courses that do not allow save-energy mode get a notice and leave the mode unchanged.
        if (!Singleton<CourseManager>.Instance.CurrentCourse.IsEnableSaveEnergyMode)
        {
            Singleton<ModalFactory>.Instance.ShowTip(I2.Loc.ScriptLocalization.Get("Course/FunctionNotAvailable"), null);
            return;
        }
        Singleton<AttackManager>.Instance.ToggleSaveEnergyMode();
        RefreshComponents();

        // The suffix picks the hint, for example ".../Hint/SaveEnergyOn" after the mode has been
        // turned on.
        var hintKey = "Map/UserInfo/ModeSwitch/Hint/SaveEnergy";
        if (Singleton<AttackManager>.Instance.IsSaveEnergyModeEnable())
        {
            Singleton<AnalyticsManager>.Instance.Log(PlayModeEvents.ClickSaveEnergyOn());
            hintKey += "On";
        }
        else
        {
            Singleton<AnalyticsManager>.Instance.Log(PlayModeEvents.ClickSaveEnergyOff());
            hintKey += "Off";
        }
        Singleton<ModalFactory>.Instance.ShowMessage(I2.Loc.ScriptLocalization.Get(hintKey));
    }

    private async void ToggleHoliday()
    {
        // The mode can only be enabled here, so once it is on, further confirmations do nothing.
        if (_enableHolidayMode) return;
        try
        {
            await Singleton<RequestManager>.Instance.DoQueryAsync(APIGameCharacter.EnableHolidayMode(Singleton<UserManager>.Instance.CurrentGc().id), HTTPMethods.Post);
            _enableHolidayMode = true;
            // The local character and the button are updated only after the post succeeds.
            Singleton<UserManager>.Instance.CurrentGc().in_holiday_mode = true;
            btnHoliday.gameObject.SetActive(!_enableHolidayMode);
        }
        catch (Exception err)
        {
            HandleHolidayModeException(err);
        }
    }

    private static void HandleHolidayModeException(Exception err)
    {
        // Casts to ResponseHasErrorException and appends the response's data string to the
        // ErrorHint localization key.
        var errMsg = ((ResponseHasErrorException)err).ServerResponse.GetJsonData()["data"].ToString();
        var hintKey = "Map/UserInfo/ModeSwitch/ErrorHint/" + errMsg;
        Singleton<ModalFactory>.Instance.ShowMessage(I2.Loc.ScriptLocalization.Get(hintKey));
    }

    private async UniTask FetchHolidayInfo()
    {
        var info = await Singleton<RequestManager>.Instance.DoQueryAsync(APIGameCharacter.HolidayModeInfo(), HTTPMethods.Post);
        // The server's "enable" field is parsed as a bool and decides whether the holiday button
        // is shown.
        _enableHolidayMode = bool.Parse(info.GetJsonData()["enable"].ToString());
        btnHoliday.gameObject.SetActive(!_enableHolidayMode);
    }
}
