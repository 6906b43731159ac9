/*
 * Drives the HexagonMap scene's screens on top of MultiScreenScenes. Before each switch it blocks
 * input, downloads the destination's asset list, refreshes the map when entering it and makes sure
 * the destination screen object exists. After the switch it waits 0.1 s and lets input through
 * again. SwitchToScreen hides the 3D map and stops its scheduled tasks on every switch, then
 * enters the map or changes music for the two screens that have it.
 */
using System;
using System.Collections.Generic;
using UniRx.Async;
using UnityEngine;

public class ScenesHexagonMap : MultiScreenScenes
{
    public const string SceneFolder = "Prefabs/";
    public const string ScreenMap = "HexagonMap";
    public const string ScreenAnswerQuestion = "AnswerQuestion";
    public const string ScreenMainMenu        = "MainMenu";
    public const string ScreenContentChoose   = "ContentChoose";
    public const string ScreenShop            = "Shop";
    public const string ScreenCourseLobby     = "CourseLobby";
    public const string ScreenForge           = "Forge";
    public const string ScreenMission         = "MissionPanel";
    public const string ScreenFriend          = "PanelFriends";

    private GameObject _map3DObject;

    /// <summary>
    /// Attaches asset names to a screen name; PrepareDownloadTask looks them up by currentScreen,
    /// and only MainMenu has any here.
    /// </summary>
    private enum ScreenABTaskMap
    {
        [EnumDataList(new object[]
        {
                "Partner", 
                "Ranking", 
                "TutorialTips", 
                "Character", 
                "ImageNumber", 
                "LandMonsters", 
                "LevelUp", 
                "Monsters", 
                "OpenIDIcon",
                "PartnerPanel",
                "Settings", 
                "Tutorial",
        })]
        MainMenu
    }

    public override async UniTask InitScreen()
    {
        sceneName = ScreenMap;
        currentScreen = ScreenMainMenu;
        previousScreen = ScreenMainMenu;
        // Downloads run before sceneParent is looked up, and InitializeScreen needs sceneParent
        // set; the main menu is shown directly because no SwitchScreen runs here.
        await SetDownloadTask(PrepareDownloadTask());
        sceneParent = Singleton<ResourcesManager>.Instance.GetResources("GUIs/UI/Scenes") as GameObject;
        UIUtil.SetCanvasMatchWidthOrHeight();
        InitializeScreen(ScreenMainMenu);
        SceneGameObjects[ScreenMainMenu].GetComponent<SceneObject>().sceneObject.SetActive(true);
    }
    
    public void HideMapScreen()
    {
        (Singleton<ResourcesManager>.Instance.GetResources(ScreenMap) as GameObject).GetComponent<SceneObject>().sceneObject.SetActive(false);
    }

    private static void SwitchMapBlock(bool isEnterMap)
    {
        Singleton<MapSceneManager>.Instance.SwitchMapBlock(isEnterMap);
    }

    protected override bool IsNeedToReload(string screenName)
    {
        // Shop currently must be reloaded since the price is can be changed dynamically
        return screenName == ScreenAnswerQuestion
               || screenName == ScreenShop;
    }

    protected override async UniTask BeforeSwitchScreen(string toScreenName)
    {
        Singleton<InputManager>.Instance.IsBypassAllEvent(true);
        
        // SwitchScreen has already set currentScreen to toScreenName, so this downloads the
        // destination's list.
        await SetDownloadTask(PrepareDownloadTask());

        if (toScreenName == ScreenMap)
        {
            await Singleton<MapManager>.Instance.ForceRefreshMap();
        }
        
        // Creating the destination here lets the base class find and activate it right after this
        // hook returns.
        InitializeScreen(toScreenName);
    }

    protected override async UniTask AfterSwitchScreen()
    {
        // Input stays blocked from BeforeSwitchScreen until this 0.1 s wait ends.
        await UniTask.Delay(TimeSpan.FromSeconds(0.1));
        Singleton<InputManager>.Instance.IsBypassAllEvent(false);
    }

    protected override async UniTask SwitchToScreen(string screenName)
    {
        // The renderer is fetched once and reused on later switches.
        if (_map3DObject == null)
        {
            _map3DObject = Singleton<MapSceneManager>.Instance.MapRenderer;
        }
        _map3DObject.gameObject.SetActive(false);
        Singleton<MapSceneManager>.Instance.StopScheduledTasks();
        SwitchMapBlock(screenName == ScreenMap);
        
        // Any other screen keeps whatever music was already playing.
        switch (screenName)
        {
            case ScreenMap:
                Singleton<AudioController>.Instance.PlayMapBgMusic();
                await ToMap();
                break;
            case ScreenMainMenu:
                Singleton<AudioController>.Instance.PlayMainMenuBgMusic();
                break;
        }
    }

    private static async UniTask ToMap()
    {
        // Outside the HexagonMap scene it goes back through ScenesController instead of calling
        // MapSceneManager.ToMap.
        if (ScenesController.CurrentScene != ScreenMap)
        {
            await ScenesController.BackAsync();   
        }
        else
        {
            await Singleton<MapSceneManager>.Instance.ToMap();
        }
    }

    private void InitializeScreen(string screen)
    {
        if (SceneGameObjects.ContainsKey(screen))
        {
            return;
        }
        
        string screenResPath = SceneFolder + $"{screen}/{screen}";
        var obj = Singleton<ResourcesManager>.Instance.GetResources(screenResPath);
        GameObject screenObj;
        // Without a prefab at Prefabs/{screen}/{screen}, e.g. "Prefabs/Shop/Shop", it falls back
        // to the resource named by the screen alone, used as is rather than instantiated.
        if (obj == null)
        {
            screenObj = Singleton<ResourcesManager>.Instance.GetResources(screen) as GameObject;
        }
        else
        {
            screenObj = UnityEngine.Object.Instantiate(obj) as GameObject;
        }
        
        screenObj.name = screen;
        screenObj.SetParent(sceneParent);
        SceneGameObjects[screen] = screenObj;
    }

    private List<string> PrepareDownloadTask()
    {
        // The screen name comes first, followed by any preload asset names attached to it in
        // ScreenABTaskMap.
        var currentScreenRef = new List<string>();
        currentScreenRef.Add(currentScreen);

        var downloadTasks = currentScreenRef;
        var preLoadingAssets = typeof(ScreenABTaskMap).GetEnumDataList(currentScreen);
        if (preLoadingAssets.Count > 0)
        {
            downloadTasks.AddRange(preLoadingAssets);
        }

        return downloadTasks;
    }
}
