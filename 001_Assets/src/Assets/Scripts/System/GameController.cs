/*
 * Handles the Escape key outside the splash scene: it broadcasts the key to subscribers and, on
 * the sign-in scene, asks whether to quit. It also logs analytics when the app is suspended,
 * resumed or quit.
 */
using UI;
using I2.Loc;
using UnityEngine;

public class GameController : Singleton<GameController>
{
    public delegate void OnEscape();

    public static event OnEscape Escape;

    private void Update()
    {
        if (ScenesController.IsCurrentScene("InitSplash")) return;

        #region Manipulate Event
        // Only the frame in which the key goes down counts, so holding Escape fires once.
        if (!Input.GetKeyDown(KeyCode.Escape)) return;

        // 監聽事件
        Escape?.Invoke();

        // 各頁面獨立設置
        var currentScene = ScenesController.CurrentScene;
        switch (currentScene)
        {
            case "SignIn":
                QuitGame();
                break;
            case "SignUp":
                break;
            case "HexagonMap":
                break;
        }
        #endregion
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        var analyticsEvent = pauseStatus ? Valderix.AnalyticsEvents.AppEvents.AppSuspend(ScenesController.CurrentSceneScreen) : Valderix.AnalyticsEvents.AppEvents.AppResume(ScenesController.CurrentSceneScreen);
        Singleton<AnalyticsManager>.Instance.Log(analyticsEvent);
    }

    /// <summary>
    /// Used as the confirm action of QuitGame; logs the quit event and then exits.
    /// </summary>
    public static void ForceQuitGame()
    {
        Singleton<AnalyticsManager>.Instance.Log(Valderix.AnalyticsEvents.AppEvents.AppQuit());
        Application.Quit();
    }

    public static void QuitGame()
    {
        // Shows a yes/no dialog whose confirm runs ForceQuitGame; cancel has no action, and null
        // labels are passed for both buttons.
        Singleton<ModalFactory>.Instance.ShowConfirm(
            Modal.ConfirmType.YesNo, 
            ScriptLocalization.Get("Global/QuitConfirm"), 
            ForceQuitGame, 
            null as UnityEngine.Events.UnityAction, 
            null as string, 
            null as string, 
            TMPro.TextAlignmentOptions.Center, 
            "#5ADB00", 
            "#FF4D00"
        );
    }
}
