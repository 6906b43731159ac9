/*
 * Loads the question-screen zoom-pinch tutorial tip prefab and attaches the caller's before-show
 * and after-hide callbacks to its FunctionTip.
 */
using System.Collections.Generic;
using UnityEngine;

public static class FunctionTipQuestion
{
    private const string FunctionTipQuestionPath = "Prefabs/TutorialTips/";

    private static readonly Dictionary<string, GameObject> FunctionTips = new Dictionary<string, GameObject>();
    private const string FunctionTipQuestionZoomPinch = "FunctionTipQuestionZoomPinch";

    public static GameObject ZoomPinch(FunctionTip.OnBeforeShow onBeforeShow, FunctionTip.OnAfterHide onAfterHide)
    {
        var obj = GetFunctionTip(FunctionTipQuestionPath + FunctionTipQuestionZoomPinch);
        // The loaded prefab must carry a FunctionTip component for the callbacks to be set. Each
        // call replaces the callbacks set by the previous call.
        var tip = obj.GetComponent<FunctionTip>();

        tip.SetOnBeforeShowListener(onBeforeShow);
        tip.SetOnAfterHideListener(onAfterHide);

        return obj;
    }

    private static GameObject GetFunctionTip(string functionTipPrefabPath)
    {
        GameObject prefab;

        if (!FunctionTips.TryGetValue(functionTipPrefabPath, out prefab))
        {
            prefab = Singleton<ResourcesManager>.Instance.GetResources(functionTipPrefabPath) as GameObject;
        }

        return prefab;
    }
}
