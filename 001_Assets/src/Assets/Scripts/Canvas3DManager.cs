/*
 * Shows or hides a full-screen mask object on this object's Canvas, pointing the canvas at the
 * current main camera at the set plane distance each time the mask is shown.
 */
using UnityEngine;

public class Canvas3DManager : Singleton<Canvas3DManager> {
    public float planeDistance = 10;
    public GameObject maskFull;

    Canvas _canvas3D;

    void Awake() {
        Init();
        Assert();
        HideMask();
    }

    public void ShowMask() {
        SetMainCamera();
        maskFull.gameObject.SetActive(true);
    }

    public void HideMask()
    {
        maskFull.gameObject.SetActive(false);
    }

    void Assert() {
    }

    void Init() {
        _canvas3D = GetComponent<Canvas>();
    }

    /// <summary>
    /// Camera.main is read on every ShowMask, so the canvas follows a camera that changed after a
    /// scene switch.
    /// </summary>
    void SetMainCamera() {
        _canvas3D.worldCamera = Camera.main;
        _canvas3D.planeDistance = planeDistance;
    }
}
