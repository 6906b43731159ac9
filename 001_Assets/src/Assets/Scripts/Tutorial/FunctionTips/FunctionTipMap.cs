/*
 * Supplies the map-screen tutorial tip prefabs from Prefabs/TutorialTips/ and starts the enter-map
 * tip sequence. ShowEnterMapTips hands ClickHead and then ZoomPinch to FunctionTipManager, and
 * shows nothing while AttackManager reports a resumed fight.
 */
using System.Collections.Generic;
using UnityEngine;

public static class FunctionTipMap
{
    private const string FunctionTipMapPath = "Prefabs/TutorialTips/";

    private static readonly Dictionary<string, GameObject> FunctionTips = new Dictionary<string, GameObject>();
    private const string FunctionTipMapClickHead = "FunctionTipMapClickHead";
    private const string FunctionTipMapZoomPinch = "FunctionTipMapZoomPinch";
    private const string FunctionTipMapClickMission = "FunctionTipMapClickMission";
    private const string FunctionTipMapHpBar = "FunctionTipMapHpBar";
    private const string FunctionTipMapExpBar = "FunctionTipMapExpBar";

    public static void ShowEnterMapTips()
    {
        if (!Singleton<AttackManager>.Instance.IsResumeFight())
        {
            Singleton<FunctionTipManager>.Instance.CheckAndShowFunctionTipSequence(new List<GameObject> { ClickHead(), ZoomPinch() });
        }
    }

    public static GameObject ClickHead()
    {
        // Example: the resource path becomes Prefabs/TutorialTips/FunctionTipMapClickHead; the
        // other getters follow the same pattern.
        return GetFunctionTip(FunctionTipMapPath + FunctionTipMapClickHead);
    }

    public static GameObject ZoomPinch()
    {
        return GetFunctionTip(FunctionTipMapPath + FunctionTipMapZoomPinch);
    }

    public static GameObject ClickMission()
    {
        return GetFunctionTip(FunctionTipMapPath + FunctionTipMapClickMission);
    }

    public static GameObject HpBar()
    {
        return GetFunctionTip(FunctionTipMapPath + FunctionTipMapHpBar);
    }

    public static GameObject ExpBar()
    {
        return GetFunctionTip(FunctionTipMapPath + FunctionTipMapExpBar);
    }



    private static GameObject GetFunctionTip(string functionTipPrefabPath)
    {
        GameObject prefab;

        // Looks the path up in FunctionTips first and otherwise loads it through ResourcesManager.
        // A null or non-GameObject result comes back as null.
        if (!FunctionTips.TryGetValue(functionTipPrefabPath, out prefab))
        {
            prefab = Singleton<ResourcesManager>.Instance.GetResources(functionTipPrefabPath) as GameObject;
        }

        return prefab;
    }
}
