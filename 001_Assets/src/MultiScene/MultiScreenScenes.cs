/*
 * Base for a scene made of several screen GameObjects, of which SwitchScreen shows one at a time.
 * SwitchScreen records the previous and current names, runs the subclass hooks BeforeSwitchScreen,
 * SwitchToScreen and AfterSwitchScreen around toggling each screen's sceneObject, and can rebuild
 * the screen being left from its prefab. SceneGameObjects caches screens by name, and a screen
 * must be in it to be toggled. Download lists go through SetDownloadTask, which stores them and
 * awaits AbTaskExecuter.
 */
using System.Collections.Generic;
using Valderix;
using UniRx.Async;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;

public abstract class MultiScreenScenes
{
    public string                       sceneName     = "";
    public GameObject                   sceneParent   = null;
    public string                       currentScreen = "";
    public string                       previousScreen = "";
    /// <summary>
    /// Keyed by screen name; a missing or null entry is skipped when toggling, but ReloadScreen
    /// needs the key to exist.
    /// </summary>
    public Dictionary<string, GameObject>    SceneGameObjects = new Dictionary<string, GameObject>();
    private List<string> _downloadTasks  = new List<string>();

    protected abstract bool IsNeedToReload(string screenName);

    protected abstract UniTask SwitchToScreen(string screenName);

    protected virtual async UniTask BeforeSwitchScreen(string toScreenName)
    {
        
    }
    
    protected virtual async UniTask AfterSwitchScreen()
    {
        
    }

    protected virtual async UniTask SetDownloadTask(List<string> downloadTasks)
    {
        // Any error is logged and shown as a tip with Application.Quit as its callback, then
        // swallowed, so the caller carries on.
        try
        {
            _downloadTasks.Clear();
            _downloadTasks.AddRange(downloadTasks);
            await ExecuteScreenTask();
        }
        catch (System.Exception error)
        {
            Debug.LogError($@"Error when execute screen download task : " + error.Message);
            Singleton<ModalFactory>.Instance.ShowTip($@"{ScriptLocalization.Get("Error/NullReferenceTip")}",
                                         Application.Quit);
        }
    }
    
    public virtual async UniTask InitScreen()
    {
        
    }
    
    public async UniTask BackToScreen()
    {
        // Swaps the two names: with current "Shop" and previous "MainMenu", this switches Shop to
        // MainMenu and leaves previous as "Shop", so a second call returns to Shop.
        await SwitchScreen(currentScreen, previousScreen, true);
    }
    

    public async UniTask SwitchScreen(string fromScreenName, string toScreenName, bool isHideLoadingModal = true)
    {
        previousScreen = fromScreenName;
        currentScreen = toScreenName;

        // Runs after the names are updated, so hooks that read currentScreen already see the
        // destination.
        await BeforeSwitchScreen(toScreenName);

        if (SceneGameObjects.ContainsKey(fromScreenName) && SceneGameObjects[fromScreenName] != null)
        {
            SceneGameObjects[fromScreenName].GetComponent<SceneObject>().sceneObject.SetActive(false);
        }

        if (SceneGameObjects.ContainsKey(toScreenName) && SceneGameObjects[toScreenName] != null)
        {
            SceneGameObjects[toScreenName].GetComponent<SceneObject>().sceneObject.SetActive(true);
        }
        
        if (IsNeedToReload(fromScreenName))
        {
            ReloadScreen(fromScreenName);
        }

        await SwitchToScreen(toScreenName);
        await AfterSwitchScreen();
        
        if (isHideLoadingModal)
        {
            Singleton<ModalFactory>.Instance.HideLoadingModal();
        }
        Singleton<AnalyticsManager>.Instance.Log(AnalyticsScreens.EnterScreen(toScreenName));
    }
    
    public void ReloadScreen(string screenName)
    {
        Object.Destroy(SceneGameObjects[screenName]);
        // Instantiated with worldPositionStays true, so scale and RectTransform offsets are reset
        // below to make the new copy fill sceneParent.
        GameObject screen = Object.Instantiate(Singleton<ResourcesManager>.Instance.GetResources("Prefabs/" + screenName + "/" + screenName) as GameObject, sceneParent.transform, true);
        SceneGameObjects[screenName] = screen;
        screen.name = screenName;
        screen.transform.localScale = Vector3.one;
        RectTransform rectTransform = screen.GetComponent<RectTransform>();
        rectTransform.offsetMax     = Vector2.zero;
        rectTransform.offsetMin     = Vector2.zero;
    }

    public async UniTask ExecuteScreenTask()
    {
        try
        {
            await Singleton<AbTaskExecuter>.Instance.CheckBackgroundTaskStatus(_downloadTasks);
        }
        catch
        {
            throw;
        }
    }
}
