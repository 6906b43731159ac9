/*
 * Pans the map camera from InputManager drag events and keeps it gliding with decaying momentum
 * after release. Each screen delta is converted to a map-space offset, and the camera moves the
 * opposite way. When the pan completes, the momentum animation is awaited before the static
 * DragComplete event fires.
 */
using UniRx.Async;
using UnityEngine;

public class CameraDrag : MonoBehaviour
{
    public delegate void OnDragComplete();

    public static event OnDragComplete DragComplete;
    public float scrollSpeed = 1f;
    public bool allowScrollMomentum = true;
    public float maxMomentum = 70f;
    public float momentumDuration = 0.4f;
    private void AddListeners()
    {
        InputManager.ScreenPan += OnPan;
        InputManager.ScreenPanCompleted += OnPanCompleted;
    }
    private void RemoveListeners()
    {
        InputManager.ScreenPan -= OnPan;
        InputManager.ScreenPanCompleted -= OnPanCompleted;
    }
    private async void OnPan(Vector3 screenPosition, Vector3 deltaPosition)
    {
        // Subtracting the mapped screen origin leaves only the displacement, independent of where
        // on screen the drag happened.
        var dirN = MapUtils.ScreenToMapCoord(CameraView.Instance.Camera, deltaPosition) - MapUtils.ScreenToMapCoord(CameraView.Instance.Camera, Vector3.zero);
        // Negated so the map follows the finger rather than the camera.
        await CameraView.Instance.Move(scrollSpeed * -1f * dirN);
    }
    private async void OnPanCompleted(Vector3 screenPosition, Vector3 deltaPosition)
    {
        await AddMomentum(screenPosition, deltaPosition);
        DragComplete?.Invoke();
    }
    private void OnEnable()
    {
        AddListeners();
    }
    private void OnDisable()
    {
        RemoveListeners();
    }
#region Momentum
    private async UniTask AddMomentum(Vector3 screenPosition, Vector3 deltaPosition)
    {
        if (!allowScrollMomentum || deltaPosition == Vector3.zero)
        {
            return;
        }
        // Each axis is clamped separately; with maxMomentum 70, a release delta of (120, -30)
        // becomes (70, -30).
        var deltaX = Mathf.Clamp(deltaPosition.x, -maxMomentum, maxMomentum);
        var deltaY = Mathf.Clamp(deltaPosition.y, -maxMomentum, maxMomentum);
        var delta = new Vector3(deltaX, deltaY, 0);
        // The delta is animated down to zero over momentumDuration, and each step is replayed
        // through OnPan, so the glide slows to a stop.
        await AnimationUtil.Instance.AnimateMoveSmooth(delta, Vector3.zero, momentumDuration, (deltaPos) =>
        {
            OnPan(screenPosition, deltaPos);
        }
        );
    }
#endregion
}
