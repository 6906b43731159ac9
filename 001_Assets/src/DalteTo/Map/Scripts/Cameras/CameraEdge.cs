/*
 * Scrolls the map camera while the pointer is within edgePixels of a screen edge. Enabling passes
 * that width to InputManager and turns its edge check on; disabling turns it off after
 * unsubscribing.
 */
using UnityEngine;

public class CameraEdge : MonoBehaviour
{
    public delegate void OnEdgeLeave();

    public static event OnEdgeLeave EdgeLeave;
    public int edgePixels = 50;
    public float scrollSpeed = 1f;
    private void AddListeners()
    {
        InputManager.ScreenEdge += OnEdge;
        InputManager.ScreenEdgeLeave += OnEdgeCompleted;
    }
    private void RemoveListeners()
    {
        InputManager.ScreenEdge -= OnEdge;
        InputManager.ScreenEdgeLeave -= OnEdgeCompleted;
    }
    private async void OnEdge(Vector2 edgeVector)
    {
        // The edge vector's y is negated before the camera moves.
        await CameraView.Instance.Move(scrollSpeed * new Vector2(edgeVector.x, -edgeVector.y));
    }
    private static void OnEdgeCompleted()
    {
        EdgeLeave?.Invoke();
    }
    private void OnEnable()
    {
        InputManager.Instance.edgePixels = edgePixels;
        InputManager.Instance.isCheckScreenEdge = true;
        AddListeners();
    }
    private void OnDisable()
    {
        RemoveListeners();
        InputManager.Instance.edgePixels = 0;
        InputManager.Instance.isCheckScreenEdge = false;
    }
}
