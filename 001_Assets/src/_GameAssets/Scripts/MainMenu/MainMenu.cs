/*
 * Routes the main menu's buttons to screen switches, tips, the settings panel and the help modal.
 * Most buttons go through ButtonClicked. It closes the shared canClick gate, plays the block
 * animation on the given transform and awaits a handler. Each handler waits 0.7 seconds, does its
 * work and sets canClick back to true. The help and course lobby buttons skip the gate. The
 * settings panel is built from a prefab on first use and reused afterwards.
 */
using System;
using Valderix;
using AnalyticsEvents = Valderix.AnalyticsEvents;
using UniRx.Async;
using I2.Loc;
using TMPro;
using Utils.Extensions;
using UnityEngine;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour
{
    /// <summary>
    /// Handler type that ButtonClicked awaits; the string is a screen name, a tip message or null,
    /// depending on the button.
    /// </summary>
    delegate UniTask OnMenuButtonClicked(string parameter);

    public Button btnContent;
    public Button btnMap;
    public Button btnSetting;
    public Button btnShop;
    public Button btnHelp;
    public Button btnCourseLobby;
    public ModalHelp modalHelp;
    public GameObject settingParent;
    /// <summary>
    /// Shared gate: it is false from a gated click until that click's handler finishes, so taps
    /// made in between are dropped.
    /// </summary>
    public bool canClick = true;

    SettingPanel _setting;

    void Start()
    {
        btnContent.onClick.AddListener(() =>
        {
            // In quiz mode the tip is shown at once, without the gate or the animation, and
            // nothing else happens.
            if (Singleton<MissionCenter>.Instance.IsInQuizMode())
            {
                Singleton<ModalFactory>.Instance.ShowTip(ScriptLocalization.Get("Mission/Tip/FinishQuizModeBeforeAction"), null, null, TextAlignmentOptions.TopLeft);
                return;
            }

            if (Singleton<CourseManager>.Instance.CurrentCourse.IsShowChooseSectionsButton)
            {
                Singleton<AnalyticsManager>.Instance.Log(AnalyticsEvents.MainMenuEvents.ClickChooseContent(), AnalyticsLoggerConfig.All);
                // Only this route passes true for isIgnoreHideLoading on to ScenesController.
                ButtonClicked("ContentChoose", screen => SwitchScreen(screen, true), btnContent.transform);
            }
            else
            {
                // When the course hides the section chooser, the same gated click shows a
                // localized notice instead of switching screens.
                ButtonClicked(ScriptLocalization.Get("Course/FunctionNotAvailable"), ShowMainTip, btnContent.transform);
            }
        });

        btnMap.onClick.AddListener(() =>
        {
            Singleton<AnalyticsManager>.Instance.Log(AnalyticsEvents.MainMenuEvents.ClickMap(), AnalyticsLoggerConfig.All);
            // The animation plays on the map button's parent, and MapMenu is refreshed only after
            // the switch has completed.
            ButtonClicked("HexagonMap", async parameter =>
            {
                await SwitchScreen(parameter);
                Singleton<MapMenu>.Instance.CheckHasNewMessage();
                Singleton<MapMenu>.Instance.info.HideInfo();
            }, btnMap.transform.parent.transform);
        });

        btnShop.onClick.AddListener(() =>
        {
            Singleton<AnalyticsManager>.Instance.Log(AnalyticsEvents.MainMenuEvents.ClickShop());
            ButtonClicked("Shop", screen => SwitchScreen(screen), btnShop.transform);
        });

        btnSetting.onClick.AddListener(() =>
        {
            Singleton<AnalyticsManager>.Instance.Log(AnalyticsEvents.MainMenuEvents.ClickSettings());
            ButtonClicked(null, ShowSettingPanel, btnSetting.transform);
        });
        btnHelp.onClick.AddListener(() =>
        {
            Singleton<AnalyticsManager>.Instance.Log(AnalyticsEvents.MainMenuEvents.ClickHelp());
            modalHelp.gameObject.SetActive(true);
        });

        btnCourseLobby.onClick.AddListener(() =>
        {
            // This button does not check canClick, though SwitchScreen still sets it to true when
            // done.
            SwitchScreen("CourseLobby");
            Singleton<AnalyticsManager>.Instance.Log(AnalyticsEvents.MainMenuEvents.ClickCourseLobby());
        });
    }

    public void ShowHideModalHelp(bool isShow)
    {
        modalHelp.gameObject.SetActive(isShow);
    }

    async UniTask SwitchScreen(string toScreenName, bool isIgnoreHideLoading = false)
    {
        // The 0.7-second wait lets the block animation started in ButtonClicked play before the
        // screen changes; canClick reopens only after the switch has been awaited.
        await UniTask.Delay(TimeSpan.FromSeconds(0.7f));
        await Singleton<ScenesController>.Instance.SwitchScreen("MainMenu", toScreenName, isIgnoreHideLoading);
        canClick = true;
    }

    static void ClickedAnimation(Transform go)
    {
        go.GetComponent<Animator>().Play("MenuBlockTransform");
    }

    async UniTask ShowMainTip(string message)
    {
        await UniTask.Delay(TimeSpan.FromSeconds(0.7f));
        Singleton<ModalFactory>.Instance.ShowTip(message, null, null, TextAlignmentOptions.TopLeft);
        canClick = true;
    }

    async UniTask ShowSettingPanel(string parameter = null)
    {
        await UniTask.Delay(TimeSpan.FromSeconds(0.7f));
        // The prefab is instantiated under settingParent once; later opens reuse the cached
        // SettingPanel.
        if (_setting == null)
        {
            var go = Instantiate(Singleton<ResourcesManager>.Instance.GetResources("Prefabs/MainMenu/SettingPanel") as GameObject);
            go.SetParent(settingParent);
            _setting = go.GetComponent<SettingPanel>();
        }
        
        _setting.ShowSettingPanel();
        canClick = true;
    }
    
    async void ButtonClicked(string parameter, OnMenuButtonClicked onMenuButtonClicked, Transform t)
    {
        // Drop the click while an earlier one is still running; the handler itself sets canClick
        // back to true.
        if (!canClick)
            return;
        canClick = false;
        ClickedAnimation(t);
        await onMenuButtonClicked(parameter);
    }
}
