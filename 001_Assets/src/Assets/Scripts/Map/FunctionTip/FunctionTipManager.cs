/*
 * Shows one-time tips from prefabs, one at a time, and can walk a list of them in order. A tip is
 * shown only when tutorials are allowed and not running, no dialogue is up, and its name has no
 * watched flag in PlayerPrefs. Hiding a tip sets that flag, destroys the shown copy and moves to
 * the next list entry. The list position is shared state that ShowNextFunctionTip advances and
 * that resets after the last entry.
 */
using System.Collections.Generic;
using UnityEngine;

public class FunctionTipManager : Singleton<FunctionTipManager>
{   
    List<GameObject> _currentFunctionTips;
    FunctionTip _currentFunctionTip;
    int _currentFunctionTipIdx = 0;

    /// <summary>
    /// If a gate check fails, it returns false without advancing the list. If the tip was already
    /// watched, it moves straight on to the next list entry, which can skip several watched tips in
    /// a row.
    /// </summary>
    public bool CheckAndShowFunctionTip(GameObject functionTipPrefab)
    {
        if (Singleton<BuildConfig>.Instance.IsSkipTutorials())
        {
            return false;
        }

        if (!Singleton<CourseManager>.Instance.CurrentCourse.IsEnableTutorial)
        {
            return false;
        }

        if (Singleton<TutorialManager>.Instance.IsDoingTutorial())
        {
            return false;
        }

        if (Singleton<PartnerManager>.Instance.IsDialoguesShowing())
        {
            return false;
        }

        var functionTip = functionTipPrefab.GetComponent<FunctionTip>();
        var isNeeded = NeedToShowFunctionTip(functionTip.Name);
        if (isNeeded)
        {
            UpdateCurrentFunctionTip(functionTip);
            InitTipPosition(_currentFunctionTip.gameObject);
            _currentFunctionTip.EmitOnBeforeShow();
        }else{
            _currentFunctionTip = null;
            ShowNextFunctionTip();
        }
        return isNeeded;
    }

    public void CheckAndShowFunctionTipSequence(List<GameObject> functionTipPrefabs)
    {
        if (!Singleton<CourseManager>.Instance.CurrentCourse.IsEnableTutorial)
        {
            return;
        }

        if (Singleton<TutorialManager>.Instance.IsDoingTutorial())
        {
            return;
        }

        // The list must hold at least one prefab, and showing starts with its first element.
        _currentFunctionTips = functionTipPrefabs;
        CheckAndShowFunctionTip(_currentFunctionTips[0]);
    }

    public void HideCurrentFunctionTip()
    {
        if (_currentFunctionTip == null)
        {
            return;
        }

        SetFunctionTipPref(_currentFunctionTip.Name, true);
        _currentFunctionTip.EmitOnAfterHide();

        Destroy(_currentFunctionTip.gameObject);
        _currentFunctionTip = null;

        ShowNextFunctionTip();
    }

    public bool IsShowingFunctionTip(){
        return _currentFunctionTip != null;
    }

    async void ShowNextFunctionTip()
    {
        if(_currentFunctionTips == null)
        {
            return;
        }
        // After the last entry, the list and the position are cleared, and InputManager ignores
        // gesture events for one frame.
        if(_currentFunctionTipIdx + 1 < _currentFunctionTips.Count)
        {
            _currentFunctionTipIdx += 1;
            CheckAndShowFunctionTip(_currentFunctionTips[_currentFunctionTipIdx]);
        }else{
            _currentFunctionTips = null;
            _currentFunctionTipIdx = 0;
            await Singleton<InputManager>.Instance.BypassAllEventForFrames(1);
        }
    }

    static bool NeedToShowFunctionTip(string functionTipName)
    {
        // An unset key reads as 0, so a tip counts as unwatched until HideCurrentFunctionTip
        // stores 1 under its name.
        int idx = PlayerPrefs.GetInt(functionTipName, 0);
        return idx == 0;
    }

    static void SetFunctionTipPref(string functionTipName, bool isWatched)
    {
        var pref = isWatched ? 1 : 0;
        PlayerPrefs.SetInt(functionTipName, pref);
    }

    void UpdateCurrentFunctionTip(FunctionTip functionTip)
    {
        // The copy is parented to this manager with its world position kept. Its scale is then
        // reset, its name is set to the prefab's name, and the prefab component's listeners are
        // copied onto it.
        var functionTipGo = Instantiate(functionTip.gameObject, transform, true);
        var functionTipComp = functionTipGo.GetComponent<FunctionTip>();
        functionTipComp.SetOnBeforeShowListener(functionTip.GetOnBeforeShowListener());
        functionTipComp.SetOnAfterHideListener(functionTip.GetOnAfterHideListener());
        _currentFunctionTip = functionTipComp;
        
        functionTipGo.name = functionTip.gameObject.name;
        functionTipGo.transform.localScale = Vector3.one;
        
    }

    private static void InitTipPosition(GameObject functionTipGo)
    {
        var rt = functionTipGo.GetComponent<RectTransform>();

        // Zero offsets make the rect match its anchors.
        rt.offsetMax = Vector2.zero;
        rt.offsetMin = Vector2.zero;
    }
}
