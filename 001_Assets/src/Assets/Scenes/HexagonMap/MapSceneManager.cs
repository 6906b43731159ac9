/*
 * Runs the hexagon map scene's lifecycle. ExecuteHexTask calls InitScene, which refreshes the
 * locale and courses and shows mission notifications on first entry. It then passes through
 * AfterCheckCourse (IP gate), DoAfterCheckCourse (character, user info and pre-quiz checks) and
 * LoadMapScene, which runs one batch of map refresh tasks ending with the scheduled tasks. A
 * static _mapSceneState keeps loads and reloads from overlapping, and ReloadScene tears the scene
 * down and navigates to HexagonMap again. Exceptions escaping that chain go through
 * HandleExceptions, which sends the user to another scene, reloads, or rethrows. ToMap handles
 * coming back to the map: after a question it plays level-up and attack effects with input locked,
 * otherwise it restarts the scheduled tasks.
 */
using System;
using System.Collections.Generic;
using Valderix.Exceptions;
using BestHTTP.SocketIO3;
using CardAndPages;
using CourseModel;
using Reference.Map.Model;
using I2.Loc;
using PagamoDataModel;
using PagamoDataModel.Course;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UniRx.Async;


/// <summary>
/// Scheduled tasks and the UI counter belong to the instance, while the scene state and first-entry
/// flags are static and so outlive any one instance.
/// </summary>
public class MapSceneManager : Singleton<MapSceneManager>
{
    /// <summary>
    /// LoadMapScene moves the state from NotReady to Loading, then to Ready on success or back to
    /// NotReady on failure; ReloadScene sets Reloading and CleanScene resets it to NotReady.
    /// </summary>
    private enum MapSceneState
    {
        NotReady,
        Loading,
        Reloading,
        Ready
    }

    [SerializeField]
    private GameObject mapRenderer;

    [SerializeField]
    private GameObject background;

    [SerializeField]
    private RectMask2D bgMask;

    [SerializeField]
    private GameObject _levelUpObject;

    [SerializeField]
    private MissionNotificationController missionNotificationController;

    /// <summary>
    /// Filled by GetLevelUpSettingName and then lowercased as a whole, so a Country of "US" gives
    /// "images/levelup/level_up_us_00".
    /// </summary>
    private const string LevelUpImageName = "Images/LevelUp/level_up_{0}_00";

    private const string LevelUpAnimationName = "levelup{0}";

    /// <summary>
    /// Looked up lazily from _levelUpObject in InitializeLevelUp and reused after that.
    /// </summary>
    private FadeIn _levelUpFadeIn;

    /// <summary>
    /// Created here so the property is never null when OnDestroy or the task helpers use it.
    /// </summary>
    public MapSceneManager()
    {
        ScheduledTaskManager = new ScheduledTaskManager();
    }

    private void OnDestroy()
    {
        ScheduledTaskManager.StopAllScheduledTasks();
    }

    public ScheduledTaskManager ScheduledTaskManager { get; }

    public GameObject MapRenderer => mapRenderer;

    /// <summary>
    /// Cleared by ExecuteHexTask once InitScene returns without throwing; CheckHavingLands uses it
    /// to choose between the generate-map tip and the respawn tip.
    /// </summary>
    public static bool IsFirstEnterCurrentMap = true;

    /// <summary>
    /// While true, InitScene shows mission notifications; it is cleared alongside
    /// IsFirstEnterCurrentMap.
    /// </summary>
    public static bool IsFirstEnterMap = true;

    private static MapSceneState _mapSceneState = MapSceneState.NotReady;

    /// <summary>
    /// Count of open map UIs; RemoveUiStack keeps it at zero or above and ToMap resets it.
    /// </summary>
    private int _uiStacks;

    /// <summary>
    /// Passes isReload as true only if the static state reads Reloading when this runs; being async
    /// void, callers cannot await it.
    /// </summary>
    public async void ExecuteHexTask()
    {
        await InitScene(_mapSceneState == MapSceneState.Reloading);
        IsFirstEnterCurrentMap = false;
        IsFirstEnterMap = false;
    }

    public async UniTask InitScene(bool isReload = false)
    {
        try
        {
            // Steps run strictly in sequence; each awaited refresh finishes before the next check
            // starts.
            await Singleton<ServerTranslationManager>.Instance.RefreshLocale(LocalizationManager.CurrentLanguageCode);
            Singleton<UserManager>.Instance.CheckAccountMergeStatus();
            await Singleton<CourseManager>.Instance.UpdateCoursesFromServer();
            if (IsFirstEnterMap)
            {
                await missionNotificationController.CheckAndShowMissionNotifications();
            }
            Singleton<CourseManager>.Instance.CourseCheck();
            // This can end early without an exception (invalid IP or a pending pre-quiz), and
            // InitMapMenuSetting still runs in that case.
            await AfterCheckCourse(isReload);
            Singleton<MapMenu>.Instance.InitMapMenuSetting();
        }
        catch (Exception err)
        {
            // Exceptions that HandleExceptions does not recognise are rethrown from here.
            HandleExceptions(err);
        }
    }

    public async UniTask ReloadScene()
    {
        // Returns at once while a load or reload is already marked as in progress.
        if (_mapSceneState == MapSceneState.Loading || _mapSceneState == MapSceneState.Reloading)
        {
            return;
        }

        _mapSceneState = MapSceneState.Reloading;
        // The loading modal is hidden at the end of LoadMapScene, on both success and failure.
        Singleton<ModalFactory>.Instance.ShowLoadingModal();
        CleanScene();
        await Singleton<AccountProviderManager>.Instance.AutoSignIn();
        await ScenesController.ToScenes("HexagonMap", true);
    }

    public void StartScheduledTasks()
    {
        ScheduledTaskManager.StartAllScheduledTasks();
    }

    public void StopScheduledTasks()
    {
        ScheduledTaskManager.StopAllScheduledTasks();
    }

    public void ContinuePreQuiz()
    {
        Singleton<ModalFactory>.Instance.ShowLoadingModal();
        // The screen is switched before CheckPreQuiz is called.
        Singleton<ScenesController>.Instance.SwitchScreen("AnswerQuestion", "HexagonMap");
        Singleton<PreQuizManager>.Instance.CheckPreQuiz();
    }

    public void AddUiStack()
    {
        _uiStacks += 1;
    }

    public void RemoveUiStack()
    {
        // Clamped so an extra remove cannot go negative: a count of 0 becomes -1 and then 0 again.
        _uiStacks -= 1;
        _uiStacks = _uiStacks < 0 ? 0 : _uiStacks;
    }

    public void ClearMapUIs()
    {
        _uiStacks = 0;
    }

    public bool IsUiStackEmpty()
    {
        return _uiStacks == 0;
    }

    public void SwitchMapRenderer(bool isTurnOnRenderer)
    {
        mapRenderer.SetActive(isTurnOnRenderer);
    }

    public async UniTask ToMap()
    {
        // The UI count is reset and the renderer turned on before the previous-screen handling
        // runs.
        ClearMapUIs();
        SwitchMapRenderer(true);
        await DoCheckPreviousScene();
    }

    public void SwitchMapBlock(bool isEnterMap)
    {
        // Entering the map hides the background and disables its mask; leaving does the reverse.
        background.SetActive(!isEnterMap);
        bgMask.enabled = !isEnterMap;
    }

    private void CleanScene()
    {
        // Already clean, so the teardown is skipped; when called from ReloadScene the state has
        // just been set to Reloading, so the teardown runs.
        if (_mapSceneState == MapSceneState.NotReady)
        {
            return;
        }

        _mapSceneState = MapSceneState.NotReady;
        ScheduledTaskManager.KillAllScheduledTasks();
        Singleton<PartnerManager>.Instance.ClearPartners();
        Singleton<MapManager>.Instance.DestroyMap();
        Singleton<HexagonInfoPanel>.Instance.HideHexagonInfoPanel();
        Singleton<AccountProviderManager>.Instance.Reset();
    }

    private PagamoTask GetInitMapSceneTasks()
    {
        // The tasks are wrapped in a PagamoBatchTaskFIFO in list order. Check-lands comes after
        // the map refreshes, and starting the scheduled tasks comes last. Building the list calls
        // StartAllScheduledTasks, which registers the scheduled tasks at that moment, before the
        // batch runs.
        List<PagamoTask> tasks = new List<PagamoTask>();
        tasks.Add(TasksMap.RefreshCourseParameter());
        tasks.Add(TasksMap.RefreshTerrain());
        tasks.Add(TasksMap.RefreshMonster());
        tasks.Add(TasksMap.RefreshMapSetting());
        tasks.Add(TasksMap.RefreshMessage());
        tasks.Add(TasksMap.RefreshContents());
        tasks.Add(TasksMap.RefreshMission());
        tasks.Add(TasksMap.RefreshShopItems());
        tasks.Add(TasksMap.RefreshFriends());
        tasks.Add(TasksMap.RefreshDailyRewards());
        tasks.Add(TasksMap.InitMap());
        tasks.Add(TasksMap.RefreshMap());
        tasks.Add(TasksMap.RefreshPartners());
        tasks.Add(CheckLandsTask());
        tasks.Add(StartAllScheduledTasks());
        return new PagamoBatchTaskFIFO(tasks);
    }

    private void RegisterScheduledTasks()
    {
        ScheduledTaskManager.RegisterScheduledTask(ScheduledTasksMap.RefreshContents());
        ScheduledTaskManager.RegisterScheduledTask(ScheduledTasksMap.RefreshMap());
        ScheduledTaskManager.RegisterScheduledTask(ScheduledTasksMap.RefreshMission());
        ScheduledTaskManager.RegisterScheduledTask(ScheduledTasksMap.RefreshMessage());
    }

    private PagamoTask StartAllScheduledTasks()
    {
        RegisterScheduledTasks();
        // Registration happens when this method is called; only the start is deferred into the
        // returned PagamoTask.
        return ScheduledTaskManager.StartAllAsPagamoTask();
    }

    private PagamoTask CheckLandsTask()
    {
        // Only wraps the delegate with a localized tip; CheckHavingLands runs when the batch
        // executes the task.
        PagamoTask.ExecuteTask executeTask = CheckHavingLands;
        string tips = ScriptLocalization.Get("PagamoTask/Map/CheckingLands");
        return new PagamoTask(executeTask, tips);
    }

    private async UniTask AfterCheckCourse(bool isReload)
    {

        await Singleton<CourseManager>.Instance.RefreshCurrentCourseParameter();
        await Singleton<CourseManager>.Instance.RefreshCurrentCourseSetting();

        var currentCourse = Singleton<CourseManager>.Instance.CurrentCourse;
        // Skips the IP check only when a current course exists and has no IP limit; a null course
        // also goes through the IP check.
        if (currentCourse != null && !currentCourse.HasIpLimit)
        {
            await DoAfterCheckCourse(isReload);
        }
        else
        {
            var isValidIp = await Singleton<NetworkUtil>.Instance.CheckValidUserIpAuth();
            // The periodic IP check is started with the first result whether or not that result is
            // valid.
            Singleton<NetworkUtil>.Instance.StartCheckValidIpPeriodically(isValidIp);

            if (isValidIp)
            {
                await DoAfterCheckCourse(isReload);
            }
            else
            {
                // With an invalid IP the map is not loaded; closing the tip forces the user back
                // to the course lobby.
                Singleton<ModalFactory>.Instance.ShowTip(ScriptLocalization.Get("NetworkUtil/NotValidIP"), Singleton<CourseManager>.Instance.ForceToCourseLobby);
            }
        }

    }

    private async UniTask DoAfterCheckCourse(bool isReload)
    {
        await Singleton<CharacterManager>.Instance.CheckCourseCharacterVideo();
        await Singleton<CharacterManager>.Instance.CharacterCheck();
        Singleton<UserManager>.Instance.UserInfoCheck();

        // The pre-quiz check comes last because its result decides whether the map loads at all.
        var isPreQuiz = await Singleton<PreQuizManager>.Instance.CheckPreQuiz();
        await AfterCheckPreQuiz(isPreQuiz, isReload);
    }

    private async UniTask AfterCheckPreQuiz(bool isPreQuiz, bool isReload)
    {
        if (isPreQuiz)
        {
            // A pending pre-quiz skips the map load, the tutorial and the daily rewards.
            return;
        }

        await LoadMapScene(isReload);
        // The tutorial and daily rewards wait 0.2 s after the map load finishes.
        await UniTask.Delay(TimeSpan.FromSeconds(0.2f));
        TutorialCheck();
        ShowDailyRewards();
    }

    private async UniTask LoadMapScene(bool isReload)
    {
        //Avoid Load Map Scene twice
        if (_mapSceneState == MapSceneState.Loading)
        {
            return;
        }

        _mapSceneState = MapSceneState.Loading;

        // The change-course hint is shown only on reload; the first load passes an empty hint.
        var hintMessage = isReload ? ScriptLocalization.Get("PagamoTask/Loading/ChangeCourse") : "";
        try
        {
            await Singleton<GlobalTaskExecuter>.Instance.RunTasks(GetInitMapSceneTasks(), showLoadingProgressModal: true, hintMessage);
            _mapSceneState = MapSceneState.Ready;
            Singleton<MapMenu>.Instance.UpdateAvatarIcon();

            // On a first load the renderer is switched off and the map screen hidden; on a reload
            // the map stays visible.
            if (!isReload)
            {
                SwitchMapRenderer(false);
                if (ScenesController.CurrentMultiScreenScenes is ScenesHexagonMap hexagonMapSetting)
                {
                    hexagonMapSetting.HideMapScreen();
                }
            }

            Singleton<ModalFactory>.Instance.HideLoadingModal();
        }
        catch
        {
            // The state goes back to NotReady so a later load is not blocked, and the exception
            // reaches InitScene's HandleExceptions.
            _mapSceneState = MapSceneState.NotReady;
            Singleton<ModalFactory>.Instance.HideLoadingModal();
            throw;
        }
    }

    /// <summary>
    /// Completes at once unless respawn is enabled, the course is not a contest in holiday mode,
    /// the course is open, and the user occupies zero hexagons. In that last case the task
    /// completes only after the tip is closed, and it faults with NoLandsException, which
    /// HandleExceptions turns into ReloadScene.
    /// </summary>
    private UniTask CheckHavingLands()
    {
        var checkLandsCompletionSource = new UniTaskCompletionSource();

        if (!Singleton<CourseManager>.Instance.CurrentCourse.parameter.Config.IsEnableRespawn)
        {
            checkLandsCompletionSource.TrySetResult();
        }
        else if (Singleton<CourseManager>.Instance.CurrentCourse.IsContest && Singleton<UserManager>.Instance.CurrentGc().in_holiday_mode)
        {
            checkLandsCompletionSource.TrySetResult();
        }
        else if (Singleton<CourseManager>.Instance.CurrentCourse.parameter.Config.IsCourseClosed)
        {
            checkLandsCompletionSource.TrySetResult();
        }
        else if (Singleton<UserManager>.Instance.CurrentGc().hexagon_occupation == 0)
        {
            var message = IsFirstEnterCurrentMap ? ScriptLocalization.Get("Map/Tips/GenerateMap") : ScriptLocalization.Get("Map/Tips/Respawn");
            Singleton<ModalFactory>.Instance.ShowTip(message, () =>
            {
                checkLandsCompletionSource.TrySetException(new NoLandsException(message)
                {
                    IsRethrow = true, IsShowTip = false
                });
            });
        }
        else
        {
            checkLandsCompletionSource.TrySetResult();
        }

        return checkLandsCompletionSource.Task;
    }

    /// <summary>
    /// The timeline is a 1 s fade-in, a 1.1 s wait, the country's levelup animation, a 1.2 s wait,
    /// a 1 s fade-out and a final 1.2 s wait. That is 3.5 s of delays before the object is hidden
    /// and reset.
    /// </summary>
    private async UniTask PlayLevelUpAnimation()
    {
        InitializeLevelUp();
        _levelUpObject.SetActive(true);

        var levelUp = Singleton<AttackManager>.Instance.GetAttackResult().level_up_data;
        // level_up_data is the number drawn with the level-up digit images.
        _levelUpObject.FindChild("LevelText").GetComponent<ImageNumberUtil>().SetImageNumber(levelUp, ImageNumberType.LevelUp);

        _levelUpFadeIn.SetGroupImage(_levelUpObject);
        _levelUpFadeIn.StartFade(1f, true);

        await UniTask.Delay(TimeSpan.FromSeconds(1.1f));

        var animatorObject = _levelUpObject.GetComponent<Animator>();
        // The Animator is switched on if needed so that Play has an effect.
        if (!animatorObject.enabled)
        {
            animatorObject.enabled = true;
        }
        animatorObject.Play(GetLevelUpSettingName(LevelUpAnimationName));

        await UniTask.Delay(TimeSpan.FromSeconds(1.2f));

        _levelUpFadeIn.StartFade(1f, false);
        await UniTask.Delay(TimeSpan.FromSeconds(1.2f));

        _levelUpObject.SetActive(false);
        // Digit images are closed and alpha restored so the next level-up starts from a clean
        // state.
        _levelUpObject.FindChild("LevelText").GetComponent<ImageNumberUtil>().CloseAllImageNumber();
        _levelUpFadeIn.ResetImageAlpha(1f);
    }

    private void InitializeLevelUp()
    {
        if (_levelUpObject == null)
        {
            return;
        }

        _levelUpObject.FindChild("Background").GetComponent<Image>().sprite =
            Singleton<ResourcesManager>.Instance.GetResources(GetLevelUpSettingName(LevelUpImageName), typeof(Sprite)) as
                Sprite;
        if (_levelUpFadeIn == null)
        {
            _levelUpFadeIn = _levelUpObject.GetComponent<FadeIn>();
        }
    }

    private static string GetLevelUpSettingName(string translateString)
    {
        // The country fills the {0} placeholder; for example, "levelup{0}" with "US" gives
        // "levelupus".
        return string.Format(translateString, Singleton<BuildConfig>.Instance.Country).ToLower();
    }

    private static void ShowDailyRewards()
    {
        // Shown only when IsFirstLogin is false at the moment of the call, including when it is
        // called from HandleOnTutorialEnd.
        if (!PreferenceManager.IsFirstLogin)
        {
            Singleton<DailyRewardsManager>.Instance.ShowDailyRewards();
        }
    }

    private void TutorialCheck()
    {
        // The tutorial starts only when the course enables it, this is a first login, and the
        // build does not skip tutorials.
        if (!Singleton<CourseManager>.Instance.CurrentCourse.IsEnableTutorial ||
            !PreferenceManager.IsFirstLogin ||
             Singleton<BuildConfig>.Instance.IsSkipTutorials())
        {
            return;
        }

        Singleton<TutorialManager>.Instance.StartTutorial(HandleOnTutorialEnd);
    }

    /// <summary>
    /// After the tutorial, the map screen runs the partner check and the enter-map tips, while the
    /// main menu shows daily rewards; the back button is shown in every case.
    /// </summary>
    private static async void HandleOnTutorialEnd()
    {
        if (ScenesController.CurrentSceneScreen == "HexagonMap")
        {
            await DoCheckPartner();
            FunctionTipMap.ShowEnterMapTips();
        }
        else if (ScenesController.CurrentSceneScreen == "MainMenu")
        {
            ShowDailyRewards();
        }

        Singleton<MapMenu>.Instance.ShowBtnBack();
    }

    private static async UniTask ShowAttackEffect()
    {
        HexEffect attackEffect;
        var attackResult = Singleton<AttackManager>.Instance.GetAttackResult();

        // Explosion hits get one explosion effect and one bomb sound per hex; otherwise a single
        // attack effect plays on the selected hexagon.
        if (attackResult.explosionHexs != null && attackResult.explosionHexs.Count > 0)
        {
            attackEffect = OneTimeEffect.GetAttackExplosionEffect();

            foreach (var pair in attackResult.explosionHexs)
            {
                // Each explosion entry stores the hex coordinate as the first two elements of its
                // value.
                var hexPosition = new HexCoord(pair.Value[0], pair.Value[1]);
                var hexagon = Singleton<HexagonManager>.Instance.GetHexagon(hexPosition);

                Singleton<AudioController>.Instance.PlayBombSound();
                // A missing hexagon returns from the whole method, skipping the remaining hexes
                // and the hexagon animation.
                if (hexagon == null) return;
                Singleton<HexagonEffectManager>.Instance.ShowOneTimeEffect(attackEffect, hexagon);
            }
        }
        else
        {
            attackEffect = OneTimeEffect.GetAttackEffect();
            Singleton<HexagonEffectManager>.Instance.ShowOneTimeEffect(attackEffect,
                Singleton<HexagonSelectManager>.Instance.SelectedHexagon);
        }

        if (attackResult.affectedHexagons.Count > 0)
        {
            await HexagonActionManager.PlayHexagonAnimation(attackResult.animationHexagon,
                attackResult.affectedHexagons, attackResult.status, attackResult.effectType);
        }
    }

    private void HandleExceptions(Exception err)
    {
        // Only one level of InnerException is unwrapped before matching.
        var innerException = err.InnerException ?? err;
        if (innerException is EmailNeedConfirm)
        {
            HandleEmailNotVerifyYet();
        }
        else if (innerException is EmailNeedReset)
        {
            HandleEmailNotVerifyYet();
        }
        else if (innerException is NoSelectedCourseException)
        {
            HandleNoCourse();
        }
        else if (innerException is AccountNeedToMergeException)
        {
            HandleAccountMerge();
        }
        else if (innerException is NoSelectedCharacterException || innerException.Message == "CHARACTER_NOT_FOUND")
        {
            HandleNoCharacter();
        }
        else if (innerException is UserNeedInfoException)
        {
            HandleNeedUserInfo();
        }
        else if (innerException is NoLandsException)
        {
            // Having no lands triggers a full reload; the returned task is not awaited.
            ReloadScene();
        }
        else
        {
            throw err;
        }
    }

    private static void HandleEmailNotVerifyYet()
    {
        ScenesController.ToScenes("UpdateUserInfo");
    }

    private static void HandleNoCourse()
    {
        Singleton<ScenesController>.Instance.SwitchScreen("MainMenu",
            "CourseLobby");
        Singleton<ModalFactory>.Instance.ShowMessage(ScriptLocalization.Get("CourseLobby/SelectCourse"));
    }

    private static void HandleNoCharacter()
    {
        ScenesController.ToScenes(ScenesController.ScenesSelectCharacter);
    }

    private static void HandleAccountMerge()
    {
        ScenesController.ToScenes("AccountMerge");
    }

    private static void HandleNeedUserInfo()
    {
        ScenesController.ToScenes("UpdateUserInfo");
    }

    private async UniTask DoCheckPreviousScene()
    {
        // Coming from MainMenu also falls through to DoRefreshMap below, because only
        // AnswerQuestion takes the other branch.
        if (ScenesController.CurrentMultiScreenScenes.previousScreen == "MainMenu")
        {
            Singleton<MapMenu>.Instance.OnMapBackReceiver();
        }

        if (ScenesController.CurrentMultiScreenScenes.previousScreen == "AnswerQuestion")
        {
            await DoAfterFinishQuestion();
        }
        else
        {
            DoRefreshMap();
        }

        // The partner check and the enter-map tips run after either branch.
        await DoCheckPartner();
        FunctionTipMap.ShowEnterMapTips();
    }

    private async UniTask DoAfterFinishQuestion()
    {
        // The full attack sequence runs only for a correct answer on an attack battle. Zoom, input
        // and the info buttons are locked first and restored in finally even if an animation
        // throws.
        if (IsShowAttackAnimation())
        {
            Singleton<CameraView>.Instance.Lock(CameraView.CameraLockType.Zoom);
            Singleton<InputManager>.Instance.IsBypassAllEvent(true);
            Singleton<HexagonInfoPanel>.Instance.DisableInfoButtons();

            try {
                // Inside the attack sequence, level-up is skipped in contests; the non-attack
                // branch below plays it without that check.
                if (Singleton<AttackManager>.Instance.GetAttackResult().level_up_data > 0 &&
                    !Singleton<CourseManager>.Instance.CurrentCourse.IsContest)
                {
                    await PlayLevelUpAnimation();
                }

                await UniTask.Delay(TimeSpan.FromSeconds(0.2f));
                // The HP bar decrease and the attack effect run concurrently, and the step waits
                // for both.
                await UniTask.WhenAll(
                    Singleton<HexagonInfoPanel>.Instance.HpBarAnimationDecrease(Singleton<AttackManager>.Instance
                        .GetAttackResult().total_damage), ShowAttackEffect());

            }
            finally {
                Singleton<CameraView>.Instance.Lock(0);
                Singleton<InputManager>.Instance.IsBypassAllEvent(false);
                Singleton<HexagonInfoPanel>.Instance.EnableInfoButtons();
            }
        }
        else if (Singleton<AttackManager>.Instance.GetAttackResult() != null &&
                 Singleton<AttackManager>.Instance.GetAttackResult().level_up_data > 0)
        {
            await PlayLevelUpAnimation();
        }

        // Completed missions pop out at the end of every return from a question.
        Singleton<MissionCenter>.Instance.AutoPopOutMissionComplete();
    }

    private void DoRefreshMap()
    {
        // Scheduled tasks restart here only for returns from screens other than AnswerQuestion.
        StartScheduledTasks();
        if (Singleton<CourseManager>.Instance.CurrentCourse.IsContest)
        {
            Singleton<EsportActionManager>.Instance.UpdateEsportPanelData();
        }
    }

    private static async UniTask DoCheckPartner()
    {

        // The partner tutorial check runs only for courses with pets enabled.
        if (Singleton<CourseManager>.Instance.CurrentCourse.IsEnablePet)
        {
            await Singleton<PartnerManager>.Instance.CheckStartPartnerTutorial();
        }
    }

    private static bool IsShowAttackAnimation()
    {
        return Singleton<AttackManager>.Instance.IsAnswerCorrect() && Singleton<AttackManager>.Instance.IsBattleTypeAttack();
    }
}
