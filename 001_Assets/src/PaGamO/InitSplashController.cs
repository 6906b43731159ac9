/*
 * Runs the app's startup sequence in the first scene. It clears cookies, shows a loading-progress
 * modal, then awaits five startup tasks in order: update check, audio reset, question templates,
 * auto sign-in and server config. Update drives the bar from the count of finished tasks and loads
 * the hexagon map at 100. Without stored user data the run stops and routes to region choice or
 * the sign-in scene. Any exception shows a tip and goes to the sign-in scene.
 */
using System;
using I2.Loc;
using UnityEngine;

public class InitSplashController : MonoBehaviour {
    private const float MinProgress = 0f;
    private const float MaxProgress = 100f;
    public ModalChooseRegion modalChooseRegion;

    private LoadingProgress _loadingProgress;
    private float _totalProgress;
    private int _successTaskCount;

    /// <summary>
    /// Static, and starts as AllRight, the enum's default. Only TryAutoSignIn assigns it, and no
    /// code in this class sets it back.
    /// </summary>
    private static RunTaskStatus _status;
    private bool isStartTrack = false;

    private void Awake() {
        BestHTTP.Cookies.CookieJar.Clear();
        SetupModalChooseRegion();
    }

    private void Start() {
        Singleton<AnalyticsManager>.Instance.Log(
            Valderix.AnalyticsScreens.EnterScreen(ScenesController.ScenesInit)
        );
        Singleton<AnalyticsManager>.Instance.Log(Valderix.AnalyticsEvents.AppEvents.AppStart());
        Singleton<AudioController>.Instance.PlayInitBgMusic();
        InitLoadingProgress();
        StartApp();
    }

    private void Update() {
        // Tracking starts in InitLoadingProgress and stops on success or when StartApp stops
        // early.
        if (isStartTrack is false) {
            return;
        }
        _totalProgress = GetCurrentPercentage();
        _loadingProgress.SetProgress(_totalProgress);
        if (_totalProgress >= MaxProgress) {
            isStartTrack = false;
            AfterLoadingSuccess();
        }
    }

    /// <summary>
    /// Lazy wrappers run each step only when StartApp awaits it. The list is rebuilt on every call,
    /// and GetCurrentPercentage uses only its Count of five.
    /// </summary>
    private System.Collections.Generic.List<UniRx.Async.UniTask> GetInitAppTasks() {
        return new System.Collections.Generic.List<UniRx.Async.UniTask>() {
            UniRx.Async.UniTask.Lazy(CheckUpdates),
            UniRx.Async.UniTask.LazyAction(SetupAudio),
            UniRx.Async.UniTask.LazyAction(SetupQuestion),
            UniRx.Async.UniTask.Lazy(TryAutoSignIn),
            UniRx.Async.UniTask.Lazy(Singleton<RemoteServerConfig>.Instance.RefreshServerConfig),
        };
    }

    private void SetupModalChooseRegion() {
        modalChooseRegion.AddOnRegionChosen(OnRegionChosen);
    }

    private async static void OnRegionChosen(string region) {
        await UniRx.Async.UniTask.Delay(TimeSpan.FromSeconds(0.2f));
        ScenesController.ToScenes(
            ScenesController.ScenesSignIn,
            isReloadScene: false
        );
    }

    private async void StartApp() {
        try {
            await UniRx.Async.UniTask.Delay(TimeSpan.FromSeconds(0.3f));
            foreach (var task in GetInitAppTasks()) {
                await task;
                // Only TryAutoSignIn changes the status, so the loop stops right after it,
                // uncounted and before the server-config step.
                if (!IsTaskStatusAllRight()) {
                    isStartTrack = false; // stop progress
                    HandleTaskEvent();
                    return;
                }
                // Each finished task raises the bar by 100 / 5 = 20, and the one-second wait
                // spaces the steps out.
                _successTaskCount += 1;
                await UniRx.Async.UniTask.Delay(TimeSpan.FromSeconds(1));
            }
        } catch (Exception err) {
            await UniRx.Async.UniTask.Delay(TimeSpan.FromSeconds(0.2f));
            HandleException(err);
        }
    }

    private bool IsTaskStatusAllRight() {
        return _status == RunTaskStatus.AllRight;
    }

    private static void SetupAudio() {
        Singleton<AudioController>.Instance.ResetMusicSetting();
    }

    private static void SetupQuestion() {
        QuestionRenderer.InitAllQuestionTemplates();
    }

    private static UniRx.Async.UniTask CheckUpdates() {
        // The completion source makes startup wait on the player. With a non-forced new version,
        // the task completes only from the new-version tip's callback. In the forced case nothing
        // completes it here, so startup stays on this step. Errors are set on the source and
        // rethrown at the await in StartApp.
        var onCompletionSource = new UniRx.Async.UniTaskCompletionSource();
        async void Invoke() {
            try {
                await Singleton<RemoteServerConfig>.Instance.RefreshServerConfig();

                if (Singleton<RemoteServerConfig>.Instance.HasNewVersion) {
                    if (Singleton<RemoteServerConfig>.Instance.IsForceUpgrade) {
                        Singleton<RemoteServerConfig>.Instance.ForceUpgrade();
                    } else {
                        Singleton<RemoteServerConfig>.Instance.ShowNewVersionTip(() => {
                            onCompletionSource.TrySetResult();
                        });
                    }
                } else {
                    Singleton<RemoteServerConfig>.Instance.CheckClearPreferences();
                    onCompletionSource.TrySetResult();
                }
            } catch (Exception err) {
                onCompletionSource.TrySetException(err);
            }
        }
        Invoke();
        return onCompletionSource.Task;
    }

    private static async UniRx.Async.UniTask TryAutoSignIn() {
        if (PreferenceManager.HasUserDataInPref()) {
            try {
                await Singleton<AccountProviderManager>.Instance.AutoSignIn();
                Singleton<AnalyticsManager>.Instance.Log(
                    Valderix.AnalyticsEvents.SignInEvents.AutoSignInSuccess(
                        Singleton<UserManager>.Instance.currentUser.id
                        )
                    );
            } catch {
                Singleton<AnalyticsManager>.Instance.Log(
                    Valderix.AnalyticsEvents.SignInEvents.AutoSignInFailed()
                    );
                // The failure is logged, then rethrown so StartApp's catch shows the message and
                // moves to sign-in.
                throw;
            }
        } else {
            _status = RunTaskStatus.NeedToSignInEvent; // SignIn
        }
    }

    private async void HandleTaskEvent() {
        // The region modal appears only when sign-in is needed and AppInfo.NeedChooseRegion is
        // true; choosing a region then loads the sign-in scene through OnRegionChosen.
        if (
            _status == RunTaskStatus.NeedToSignInEvent
            && AppInfo.NeedChooseRegion()
        ) {
            await UniRx.Async.UniTask.Delay(TimeSpan.FromSeconds(0.3f));
            Singleton<ModalFactory>.Instance.HideLoadingProgressModal(false);
            modalChooseRegion.Show();
        } else {
            Singleton<ModalFactory>.Instance.HideLoadingProgressModal(false);
            ScenesController.ToScenes(
                ScenesController.ScenesSignIn,
                isReloadScene: false
                );
        }
    }

    private void HandleException(Exception exception) {
        // A null reference is shown as a localized generic tip instead of its raw message.
        var message = exception is NullReferenceException
        ? ScriptLocalization.Get("Error/NullReferenceTip")
        : exception.Message;
        Singleton<ModalFactory>.Instance.HideLoadingProgressModal(false);
        Singleton<ModalFactory>.Instance.ShowTip(
            message, null, null, TMPro.TextAlignmentOptions.TopLeft
            );
        ScenesController.ToScenes(
            ScenesController.ScenesSignIn,
            isReloadScene: false
        );
    }

    private void InitLoadingProgress() {
        _loadingProgress = Singleton<ModalFactory>.Instance.ShowLoadingProgressModal();
        _loadingProgress.InitProgress(MinProgress, MaxProgress);
        _totalProgress = 0f;
        isStartTrack = true;
    }

    private float GetCurrentPercentage() {
        var totalTasks = GetInitAppTasks().Count;
        // With 5 tasks and 3 done this gives 100 / 5 * 3 = 60. Once all are done it returns
        // MaxProgress itself, so Update's >= check is met.
        return (totalTasks != _successTaskCount) ? (MaxProgress / GetInitAppTasks().Count) * _successTaskCount : MaxProgress;
    }


    private enum RunTaskStatus {
        AllRight,
        NeedToSignInEvent,
    }

    private async void AfterLoadingSuccess() {
        await UniRx.Async.UniTask.Delay(TimeSpan.FromSeconds(0.3f));
        Singleton<ModalFactory>.Instance.HideLoadingProgressModal(false);
        ScenesController.ToScenes(
            ScenesController.ScenesHexagonMap,
            isReloadScene: false
        );
    }
}
