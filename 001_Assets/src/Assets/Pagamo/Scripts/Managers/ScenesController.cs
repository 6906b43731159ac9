/*
 * Tracks the current and previous Unity scene, switches scenes after clearing what the outgoing
 * scene holds, and runs per-scene setup once each load finishes. ToScenes records PreviousScene
 * from the active scene and sets CurrentScene before loading, so OnSceneLoaded (hooked up in
 * Awake) can read CurrentScene to wait for background downloads, start music, create prefabs and
 * hide the loading modal. Inside HexagonMap, the multi-screen scene, moves between screens go
 * through CurrentMultiScreenScenes and the static CurrentScreenName, which CurrentSceneScreen also
 * reads.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Valderix;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UniRx.Async;

public class ScenesController : Singleton<ScenesController>
{
    //登入畫面
    public const string ScenesInit = "InitSplash";
    public const string ScenesSignIn = "SignIn";
    public const string ScenesSignUp = "SignUp";

    //Multi Screen 的場景
    public const string ScenesHexagonMap = "HexagonMap";

    //角色編排
    public const string ScenesCharacterSelect = "CharacterSelect";
    public const string ScenesNewCharacterSelect = "NewCharacterSelect";

    //帳號整合
    public const string ScenesAccountMerge = "AccountMerge";

    //填寫或更新個人資料
    public const string ScenesUpdateUserInfo = "UpdateUserInfo";

    //當前場景的Screen名稱
    public static string CurrentScreenName = "";
    public static MultiScreenScenes CurrentMultiScreenScenes;
    /// <summary>
    /// Returns the new character-select scene only when the CourseManager instance, its
    /// CurrentCourse and that course's parameter all exist and Config.IsNewCharacterSelect is true;
    /// any missing link falls back to the old scene.
    /// </summary>
    public static string ScenesSelectCharacter
    {
        get
        {
            // 用來切換角色選取 新舊版介面
            if (Singleton<CourseManager>.Instance != null && Singleton<CourseManager>.Instance.CurrentCourse != null)
            {
                if (Singleton<CourseManager>.Instance.CurrentCourse.parameter != null)
                {
                    if (Singleton<CourseManager>.Instance.CurrentCourse.parameter.Config.IsNewCharacterSelect)
                    {
                        return ScenesNewCharacterSelect;
                    }
                }
            }
            return ScenesCharacterSelect;
        }
    }

    //下一場景名稱(&目前場景)
    public static string CurrentScene { get; private set; } = ScenesInit;

    //上一場景名稱
    public static string PreviousScene { get; private set; }

    //目前畫面上的螢幕名稱
    public static string CurrentSceneScreen => IsMultiScreenScenes(CurrentScene) ? CurrentScreenName : CurrentScene;


    //是否是多Screen的場景(共用HUD)
    private static readonly ScenesHexagonMap ScenesMap = new ScenesHexagonMap();

    /// <summary>
    /// Only a name equal to the sceneName of the single static ScenesHexagonMap instance counts as
    /// multi-screen.
    /// </summary>
    public static bool IsMultiScreenScenes(string scenes)
    {
        return scenes == ScenesMap.sceneName;
    }

    //檢查是否為指定場景
    public static bool IsCurrentScene(string scenes)
    {
        return CurrentScene == scenes;
    }

    //檢查是否為上一個場景
    public static bool IsPreviousScene(string scenes)
    {
        return PreviousScene == scenes;
    }


    //切換場景
    public static async UniTask ToScenes(string scenesName, bool isReloadScene = false)
    {
        // Asking for the scene already in CurrentScene does nothing unless isReloadScene is set:
        // ToScenes("SignIn") while on SignIn is skipped, and ToScenes("SignIn", true) reloads it.
        if (CurrentScene != scenesName || isReloadScene)
        {
            //取得上一個場景名稱(當前場景即為上一個場景)
            Scene curScenes = SceneManager.GetActiveScene();
            // PreviousScene comes from the active scene's real name, while CurrentScene is set
            // before cleanup and loading so OnSceneLoaded sees the target name.
            PreviousScene = curScenes.name;

            //設置下一個/當前場景名稱
            CurrentScene = scenesName;

            //清除上一個場景的資源
            await CleanPreviousSceneResource();

            //切換場景
            await SceneManager.LoadSceneAsync(scenesName);
        }
    }

    //回到上一個場景
    public static async void Back()
    {
        // Since ToScenes overwrites PreviousScene, calling Back twice moves back and forth between
        // the same two scenes; this async void form cannot be awaited, so BackAsync is the form to
        // use when the caller must wait.
        await ToScenes(PreviousScene);
    }

    public static async UniTask BackAsync()
    {
        await ToScenes(PreviousScene);
    }

    //清除上一個場景所占用的資源
    private static UniTask CleanPreviousSceneResource()
    {
        // Every step below runs synchronously, so the returned task has already completed.
        UniTaskCompletionSource task = new UniTaskCompletionSource();

        //清除上一個場景BGM        
        Singleton<AudioController>.Instance.StopBgMusic();

        Singleton<AudioController>.Instance.CleanSceneAudio();

        //從當前場景找HUD
        var scene = SceneManager.GetActiveScene();
        // Only the first root GameObject of the active scene is searched, so canvases and images
        // under any other root are left untouched.
        var root = scene.GetRootGameObjects()[0];

        //把Canvas暫時隱藏，好讓圖片知道它的 MainTexture 是不是被用到
        Canvas[] canvas = root.GetComponentsInChildren<Canvas>(true);
        foreach (var item in canvas)
        {
            // Each canvas has its enabled state flipped, so one that was already disabled becomes
            // enabled.
            item.enabled = !item.enabled;
        }

        Image[] images = root.GetComponentsInChildren<Image>(true);
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        foreach (var item in images)
        {
            // Textures are gathered by name, so two images sharing a texture add it once; names
            // containing "Unity" and empty names are not collected.
            if (!textures.ContainsKey(item.mainTexture.name) &&
                item.mainTexture != null &&
                !item.mainTexture.name.Contains("Unity") &&
                !String.IsNullOrEmpty(item.mainTexture.name))
            {
                textures[item.mainTexture.name] = item.mainTexture;
            }
            // Every image loses its sprite, but only objects named "HideBG" survive; all others
            // are destroyed.
            item.sprite = null;
            if (item.name != "HideBG")
            {
                GameObject.Destroy(item.gameObject);
            }
        }

        foreach (var item in textures)
        {
            // Each collected texture is unloaded once, after all images have released their
            // sprites.
            Resources.UnloadAsset(item.Value);
        }

        //清除上一個場景背景下載任務
        Singleton<AbTaskExecuter>.Instance.ClearTaskRecord();
        Singleton<ResourcesManager>.Instance.CleanSceneObjectPool();

        // Forces a collection after the references above are dropped, before the new scene loads.
        GC.Collect();

        task.TrySetResult();



        return task.Task;
    }


    /// <summary>
    /// 場景切換時統一會執行的動作
    /// </summary>
    /// <param name="scene"></param>
    /// <param name="loadSceneMode"></param>
    private async void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
    {
        // The loading modal is shown on every load and hidden at the end, except for HexagonMap,
        // where the early return leaves it shown.
        Singleton<ModalFactory>.Instance.ShowLoadingModal();

        // The splash scene skips waiting for its background download tasks.
        if (CurrentScene != ScenesInit)
        {
            await SetSceneDownloadTask();
        }

        //初始化所有音樂
        Singleton<AudioController>.Instance.InitializeAudios();

        switch (scene.name)
        {
            case ScenesHexagonMap:
                Singleton<AudioController>.Instance.PlayMainMenuBgMusic();

                CurrentMultiScreenScenes = ScenesMap;
                // Clearing SceneGameObjects before InitScreen keeps screen objects from an earlier
                // visit out of the lookup used by GetScreenGameObject.
                CurrentMultiScreenScenes.SceneGameObjects.Clear();

                CurrentScreenName = "MainMenu";

                await CurrentMultiScreenScenes.InitScreen();

                Singleton<MapSceneManager>.Instance.ExecuteHexTask();

                Singleton<AnalyticsManager>.Instance.Log(AnalyticsScreens.EnterScreen(CurrentScreenName));
                break;
            case ScenesSignIn:
            case ScenesSignUp:
                Singleton<AudioController>.Instance.PlayMainMenuBgMusic();
                break;
            case ScenesUpdateUserInfo:
                Singleton<AudioController>.Instance.PlayMainMenuBgMusic();
                InitSceneObject("Prefabs/UpdateUserInfo/PanelUpdateInfo", "MainBg");
                break;
            case ScenesNewCharacterSelect:
                Singleton<AudioController>.Instance.PlayCharacterSelectBgMusic();
                InitSceneObject("Prefabs/NewCharacterSelect/CharacterPanel", "UI");
                break;
            default:
                Singleton<AnalyticsManager>.Instance.Log(AnalyticsScreens.EnterScreen(scene.name));
                break;
        }
        // This check uses CurrentScene, the name set by ToScenes, not the loaded scene's name.
        if (CurrentScene == ScenesController.ScenesHexagonMap)
        {
            return;
        }
        Singleton<ModalFactory>.Instance.HideLoadingModal();
    }

    /// <summary>
    /// 取得目前場景下載中的場景內容
    /// </summary>
    /// <returns>The scene download task.</returns>
    private async UniTask SetSceneDownloadTask()
    {
        List<string> tempSceneName = new List<string>
        {
            CurrentScene
        };

        // CurrentScene is wrapped in a one-element list because CheckBackgroundTaskStatus takes a
        // list of scene names.
        var task = Singleton<AbTaskExecuter>.Instance.CheckBackgroundTaskStatus(tempSceneName);
        await task;
    }

    /// <summary>
    /// 當場景呼叫完畢之後的初始化行為
    /// </summary>
    /// <param name="path">Path.</param>
    /// <param name="parentName">Parent name.</param>
    private void InitSceneObject(string path, string parentName)
    {
        // A null or empty path logs an error and creates nothing.
        if (String.IsNullOrEmpty(path))
        {
            Debug.LogError("Init Object Path Is NUll Or Empty");
            return;
        }
        var resourceData = Singleton<ResourcesManager>.Instance.GetResources(path, null);
        var mainObject = Instantiate(resourceData) as GameObject;
        // GameObject.Find looks the parent up by name among active objects, and SetAsFirstSibling
        // puts the new panel first among its siblings so it draws behind them.
        mainObject.SetParent(GameObject.Find(parentName));
        mainObject.transform.SetAsFirstSibling();
    }

    private void Awake()
    {
        // OnSceneLoaded only runs for loads that happen after this subscription is made.
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    //回上一個子場景
    public async void BackToPreviousScreen()
    {
        // CurrentScreenName takes the previous screen's name before BackToScreen is awaited, so
        // readers see the target screen during the transition.
        CurrentScreenName = CurrentMultiScreenScenes.previousScreen;
        await CurrentMultiScreenScenes.BackToScreen();
    }

    public async UniTask BackToPreviousScreenAsync()
    {
        CurrentScreenName = CurrentMultiScreenScenes.previousScreen;
        await CurrentMultiScreenScenes.BackToScreen();
    }

    //場景內轉換至某一子場景
    public async UniTask SwitchScreen(string fromScreenName, string toScreenName, bool isIgnoreHideLoading = false)
    {
        CurrentScreenName = toScreenName;
        // The flag is inverted: isIgnoreHideLoading true passes false, so the loading modal is not
        // hidden after switching.
        await CurrentMultiScreenScenes.SwitchScreen(fromScreenName, toScreenName, !isIgnoreHideLoading);
    }

    //取得場景物件
    public GameObject GetScreenGameObject(string screenName)
    {
        // Unknown screen names return null; known ones return the sceneObject held by that
        // screen's SceneObject component.
        if (!CurrentMultiScreenScenes.SceneGameObjects.ContainsKey(screenName))
        {
            return null;
        }

        return CurrentMultiScreenScenes.SceneGameObjects[screenName].GetComponent<SceneObject>().sceneObject;
    }
}
