using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The main UI canvas (GUIs/UI): its scale and its size in canvas units.
/// </summary>
public static class UIUtil
{
    private const string GUICanvasPath = "GUIs/UI";
    private const float ReferenceAspect = 16f / 9f;

    public static GameObject GUICanvasObj => GameObject.Find(GUICanvasPath);

    public static Vector2 GetCanvasScale()
    {
        return GUICanvasObj.transform.localScale;
    }

    public static Vector2 GetScaledCanvasSize()
    {
        var rect = GUICanvasObj.GetComponent<RectTransform>().rect;
        return new Vector2(rect.width, rect.height);
    }

    /// <summary>Wider screens than the reference keep the height, narrower ones the width.</summary>
    public static void SetCanvasMatchWidthOrHeight()
    {
        var scaler = GUICanvasObj.GetComponent<CanvasScaler>();
        scaler.matchWidthOrHeight = (float)Screen.width / Screen.height > ReferenceAspect ? 1 : 0;
    }
}
