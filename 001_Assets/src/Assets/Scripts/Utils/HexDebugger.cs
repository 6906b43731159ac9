/*
 * Developer overlay toggled by the slash key that labels every on-screen object tagged "Land" with
 * its hex coordinate, rounded, from its world position.
 */
using System.Globalization;
using UnityEngine;

public class HexDebugger : MonoBehaviour {
    public float boxWidth = 90f;
    public float boxHeight = 25f;

    private bool _showDebugInfoGui;
    
    private void OnGUI() {
        if (!_showDebugInfoGui) return;
        
        // Tagged objects are searched on each OnGUI call while the overlay is on.
        var lands = GameObject.FindGameObjectsWithTag("Land");
        foreach (var land in lands) {
            ShowHexCoordForLand(land);
        }
    }

    private void Update() {
        if (Input.GetKeyDown(KeyCode.Slash)) {
            _showDebugInfoGui = !_showDebugInfoGui;
        }
    }

    private void ShowHexCoordForLand(GameObject targetObject) {
        if (Camera.main == null) return;
        
        Vector2 screenPosition = Camera.main.WorldToScreenPoint(targetObject.transform.position);
        // Positions outside the screen are skipped, which also skips a NaN from the projection.
        if (!(screenPosition.x >= 0) || !(screenPosition.x < Screen.width) 
                                     || !(screenPosition.y >= 0) || !(screenPosition.y < Screen.height)) {
            return;
        }
        
        // GUI y runs down from the top and screen y runs up from the bottom, so with height 1080 a
        // point at y 100 is drawn at 980.
        screenPosition.y = Screen.height - (screenPosition.y);
        // Shifts by half the box size so the label is centred on the object.
        screenPosition.x -= boxWidth * 0.5f;
        screenPosition.y -= boxHeight * 0.5f;

        var hex = HexConvertUtils.Pixel2Hex(targetObject.transform.position);
        GUI.Box(new Rect(screenPosition.x, screenPosition.y, boxWidth, boxHeight),
            $"({Mathf.Round(hex.x).ToString(CultureInfo.InvariantCulture)}, {Mathf.Round(hex.y).ToString(CultureInfo.InvariantCulture)})");
    }
}
