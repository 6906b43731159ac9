/*
 * Turns a single-finger press on this partner into click, long-press progress, drag and release
 * events, using a three-state machine driven from Update. A press starts only when the pointer is
 * not over UI and the raycast under it hits a collider whose parent is this object and carries the
 * Partner tag. While the press is held, the time counted by UpdatePressTime is reported as
 * progress until it passes longPressThreshold. After that, every frame emits a drag with the
 * pointer mapped onto the map plane. On release a click is sent only if the press never became a
 * drag, and a release event is always sent before the state resets.
 */
using UnityEngine;

/// <summary>
/// This class performs the gesture recognition when touching a partner on the screen.
/// </summary>
public class PartnerCollider : MonoBehaviour
{
    private const string TagPartner = "Partner";

    private enum InputState
    {
        Idle = 0,
        Pressed,
        Dragged,
    };

    [SerializeField] private float longPressThreshold = 1f;
    [SerializeField] private float mapPlaneHeight = 0.5f;

    /// <summary>
    /// When true, a held press turns into a drag on its first held frame with no progress events,
    /// and release never emits a click.
    /// </summary>
    public bool isSkipLongPressThreshold = false;

    public delegate void OnPartnerClick(Vector3 clickPosition);
    public event OnPartnerClick OnPartnerClickListener;

    /// <summary>
    /// Progress is _pressTime / longPressThreshold, so it runs from 0 up to 1.
    /// </summary>
    public delegate void OnPartnerDragCheck(float progress, Vector3 clickPosition);
    public event OnPartnerDragCheck OnPartnerDragCheckListener;

    public delegate void OnPartnerDragDown();
    public event OnPartnerDragDown OnPartnerDragDownListener;

    public delegate void OnPartnerDrag(Vector3 position, Vector3 clickPosition);
    public event OnPartnerDrag OnPartnerDragListener;

    public delegate void OnPartnerDragRelease(Vector3 position);
    public event OnPartnerDragRelease OnPartnerDragReleaseListener;

    private InputState _inputState;
    private float _pressTime;
    
    void Update()
    {
        // Only exactly one touch is handled; with zero or several touches nothing advances,
        // including the press timer.
        if (Input.touchCount != 1)
            return;

        // While a tutorial, function tip or train hint is showing, the state and timer stay frozen
        // as they are.
        if (Singleton<TutorialManager>.Instance.IsDoingTutorial())
            return;

        if (Singleton<FunctionTipManager>.Instance.IsShowingFunctionTip())
            return;

        if (Singleton<HexagonInfoPanel>.Instance.hintModalTrain.IsVisible)
            return;

        CheckPartnerInputState();
        UpdatePressTime();
    }

    private void CheckPartnerInputState()
    {
        // The branches are checked in order: button down, button held, then button up; each one
        // returns so only one runs per frame.
        if (!InputManager.IsPointerOverUiObject() && CheckHitPartner() && Input.GetMouseButtonDown(0))
        {
            if (_inputState != InputState.Idle)
                return;

            // Pressed starts only if raycast has hit an object
            _inputState = InputState.Pressed;
            return;
        }

        if (!InputManager.IsPointerOverUiObject() && Input.GetMouseButton(0))
        {
            if (_inputState != InputState.Pressed && _inputState != InputState.Dragged)
                return;

            // With longPressThreshold 1 and 0.4 s held, progress 0.4 is sent and no drag happens
            // yet; the comparison is <=, so exactly 1.0 still counts as progress.
            if (!isSkipLongPressThreshold && (_pressTime <= longPressThreshold))
            {
                var drag = _pressTime / longPressThreshold;
                EmitPartnerDragCheck(drag);
                return;
            }

            // DragDown is sent only on the frame the press turns into a drag, and only if the
            // pointer is still over this partner; otherwise the drag starts without it.
            if (_inputState == InputState.Pressed && CheckHitPartner())
            {
                EmitPartnerDragDown();
            }

            _inputState = InputState.Dragged;
            EmitPartnerDrag();
            return;
        }

        if (Input.GetMouseButtonUp(0))
        {
            if (_inputState != InputState.Pressed && _inputState != InputState.Dragged)
                return;

            // A release while still Pressed means the threshold was never passed, so a short tap
            // over the partner becomes a click.
            if (_inputState == InputState.Pressed && CheckHitPartner() && !isSkipLongPressThreshold)
            {
                EmitPartnerClick();
            }

            EmitPartnerDragRelease();
            _inputState = InputState.Idle;
            // The timer is cleared so the next press starts from zero progress.
            _pressTime = 0;
        }
    }

    /// <summary>
    /// The timer grows only in Pressed, so it stops once the drag starts and stays above the
    /// threshold until release.
    /// </summary>
    private void UpdatePressTime()
    {
        if (_inputState != InputState.Pressed)
            return;

        _pressTime += Time.deltaTime;
    }

    private bool CheckHitPartner()
    {
        if (Singleton<CameraView>.Instance.Camera == null)
            return false;

        // Raycasting with touch Input
        if (Physics.Raycast(Singleton<CameraView>.Instance.Camera.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 100f))
        {
            // A hit counts only if the collider's parent is this very object, so touching another
            // partner is ignored here.
            var target = hit.collider.transform.parent.gameObject;
            return target.CompareTag(TagPartner) && target == gameObject;
        }

        return false;
    }

    /// <summary>
    /// Returns the world hit point on this partner, or Vector3.zero when there is no camera or the
    /// pointer is off the partner, so drag listeners get zero once the finger leaves it.
    /// </summary>
    private Vector3 GetHitPosition()
    {
        if (Singleton<CameraView>.Instance.Camera == null)
            return Vector3.zero;

        // Raycasting with touch Input
        if (Physics.Raycast(Singleton<CameraView>.Instance.Camera.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 100f))
        {
            var target = hit.collider.transform.parent.gameObject;
            if (target.CompareTag(TagPartner) && target == gameObject)
                return hit.point;
        }

        return Vector3.zero;
    }

    private void EmitPartnerClick()
    {
        OnPartnerClickListener?.Invoke(GetHitPosition());
    }

    private void EmitPartnerDragCheck(float progress)
    {
        OnPartnerDragCheckListener?.Invoke(progress, GetHitPosition());
    }

    private void EmitPartnerDragDown()
    {
        OnPartnerDragDownListener?.Invoke();
    }

    private void EmitPartnerDrag()
    {
        // The Vector2 map coordinate is converted to a Vector3 with z set to 0 when passed to the
        // listener.
        Vector2 position = MapUtils.ScreenToMapCoord(Singleton<CameraView>.Instance.Camera, new Vector2(Input.mousePosition.x, Input.mousePosition.y), mapPlaneHeight);
        OnPartnerDragListener?.Invoke(position, GetHitPosition());
    }

    private void EmitPartnerDragRelease()
    {
        Vector2 position = MapUtils.ScreenToMapCoord(Singleton<CameraView>.Instance.Camera, new Vector2(Input.mousePosition.x, Input.mousePosition.y), mapPlaneHeight);
        OnPartnerDragReleaseListener?.Invoke(position);
    }
}
