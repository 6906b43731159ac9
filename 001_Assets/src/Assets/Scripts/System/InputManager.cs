/*
 * Turns TouchScript transform and tap gestures into static pan, zoom, rotate and click events.
 * When enabled, it also reports each frame that the mouse is near a screen edge. A small state
 * machine (Canceled, Began, Moving, Ended), shared by all handlers, makes a drag start, move and
 * complete in that order, and any gesture over a UI raycast hit cancels it. While isBypassAllEvent
 * is set, every gesture handler returns at once; the BypassAllEvent methods set it for a number of
 * seconds or frames.
 */
using System;
using UnityEngine;
using TouchScript.Gestures;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using UniRx.Async;

using Vector3Ext = VectorExtension;

public class InputManager : Singleton<InputManager>
{
    #region Serialize Fields
    public ScreenTransformGesture screenTransformGesture;
    public TapGesture oneTapGesture;
    /// <summary>
    /// Every gesture handler checks this first; the edge check in Update ignores it.
    /// </summary>
    public bool isBypassAllEvent = false;
    public bool isCheckScreenEdge = false;
    /// <summary>
    /// Width in pixels of the band along each screen side that counts as edge; it is also the
    /// divisor that scales the edge vector.
    /// </summary>
    public int edgePixels;
    #endregion

    public delegate void OnScreenPanStarted(Vector3 screenPosition, Vector3 deltaPosition);
    public delegate void OnScreenPan(Vector3 screenPosition, Vector3 deltaPosition);
    public delegate void OnScreenPanCompleted(Vector3 screenPosition, Vector3 deltaPosition);
    public delegate void OnScreenZoom(float deltaScale);
    public delegate void OnScreenZoomCompleted(float deltaScale);
    public delegate void OnScreenRotate(Vector3 screenPosition, float deltaRotation);
    public delegate void OnScreenRotateCompleted(float deltaScale);
    public delegate void OnScreenClick(Vector3 screenPosition);
    public delegate void OnScreenEdge(Vector2 edgeVector);
    public delegate void OnScreenEdgeLeave();

    public static event OnScreenPanStarted ScreenPanStarted;
    public static event OnScreenPan ScreenPan;
    public static event OnScreenPanCompleted ScreenPanCompleted;
    public static event OnScreenZoom ScreenZoom;
    public static event OnScreenZoomCompleted ScreenZoomCompleted;
    public static event OnScreenRotate ScreenRotate;
    public static event OnScreenRotateCompleted ScreenRotateCompleted;
    public static event OnScreenClick ScreenClick;
    public static event OnScreenEdge ScreenEdge;
    public static event OnScreenEdgeLeave ScreenEdgeLeave;

    #region Private Fields
    /// <summary>
    /// Starts as Canceled, so the first drag or tap is accepted.
    /// </summary>
    private InputState _currentState = InputState.Canceled;
    /// <summary>
    /// Edge state from the previous frame, used to send ScreenEdgeLeave once when the pointer
    /// leaves the band.
    /// </summary>
    private bool _isPreviousMouseInEdge;
    #endregion

    #region Public Methods

    public void IsBypassAllEvent(bool isBypass)
    {
        isBypassAllEvent = isBypass;
    }

    /// <summary>
    /// A hit from any active raycaster at the mouse position counts as UI, not only hits on
    /// canvases.
    /// </summary>
    public static bool IsPointerOverUiObject()
    {
        var eventData = new PointerEventData(EventSystem.current)
        {
            position = new Vector2(Input.mousePosition.x, Input.mousePosition.y)
        };
        var results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventData, results);

        return results.Count > 0;
    }
    #endregion

    #region Input Event Handlers
    // Drag Input started.
    void ScreenTransformStartedHandler(object sender, EventArgs e)
    {
        if (isBypassAllEvent) return;
        
        // Check if UI is pressed
        if (IsPointerOverUiObject())
        {
            _currentState = InputState.Canceled;
            return;
        }

        // A new drag may start only after the previous one was canceled or ended; while one is
        // Began or Moving, further starts are ignored.
        if (_currentState != InputState.Canceled && _currentState != InputState.Ended) return;

        _currentState = InputState.Began;
        EmitTransformStartedEvent();
    }

    // Drag Input still running.
    void ScreenTransformedHandler(object sender, EventArgs e)
    {
        if (isBypassAllEvent) return;
        
        // Check if UI is pressed
        if (IsPointerOverUiObject())
        {
            // A drag that moves onto UI sends the completed events first, so listeners still see
            // it close before it is canceled.
            if (_currentState == InputState.Moving)
            {
                EmitTransformCompletedEvent();
            }
            _currentState = InputState.Canceled;
            return;
        }

        if (_currentState != InputState.Began && _currentState != InputState.Moving) return;

        _currentState = InputState.Moving;
        EmitTransformedEvent();
    }

    // Drag Input Completed.
    void ScreenTransformCompletedHandler(object sender, EventArgs e)
    {
        if (isBypassAllEvent) return;
        
        // Check if UI is pressed
        if (IsPointerOverUiObject())
        {
            _currentState = InputState.Canceled;
            return;
        }
        
        // Only a drag that actually moved completes here; one still in Began is not closed.
        if (_currentState != InputState.Moving) return;

        _currentState = InputState.Ended;
        EmitTransformCompletedEvent();
    }

    void OneTapHandler(object sender, EventArgs e)
    {
        if (isBypassAllEvent) return;
        
        // Check if UI is pressed
        if (IsPointerOverUiObject())
        {
            _currentState = InputState.Canceled;
            return;
        }
        
        // Taps are accepted under the same condition as drag starts, and they leave the state at
        // Ended so that a following drag can start.
        if (_currentState != InputState.Canceled && _currentState != InputState.Ended) return;
        
        _currentState = InputState.Ended;
        EmitOneTapEvent();
    }

    /// <summary>
    /// A time of zero or less returns without touching the flag. The flag is cleared whenever a
    /// call finishes, even if an overlapping call is still waiting, so calls do not extend one
    /// another.
    /// </summary>
    public async UniTask BypassAllEventFor(float seconds)
    {
        if (seconds <= 0f) return;
        
        isBypassAllEvent = true;
        await UniTask.Delay(TimeSpan.FromSeconds(seconds));
        isBypassAllEvent = false;
    }
    public async UniTask BypassAllEventForFrames(int frameCount)
    {
        if (frameCount <= 0) return;
        
        isBypassAllEvent = true;
        await UniTask.DelayFrame(frameCount);
        isBypassAllEvent = false;
    }
    #endregion
    
    #region Private Methods

    #region Emit Events
    private void EmitTransformStartedEvent()
    {
        ScreenPanStarted?.Invoke(screenTransformGesture.ScreenPosition, screenTransformGesture.DeltaPosition);
    }

    private void EmitTransformedEvent()
    {
        // One frame can emit pan, zoom and rotate together; each is sent only when its delta is
        // meaningful.
        if (!Vector3Ext.Approximately(screenTransformGesture.DeltaPosition, Vector3.zero))
        {
            ScreenPan?.Invoke(screenTransformGesture.ScreenPosition, screenTransformGesture.DeltaPosition);
        }

        // DeltaScale is a factor where 1 means no change: 1.0005 is within kEpsilon and sends no
        // zoom, while 1.01 sends one.
        if (Math.Abs(screenTransformGesture.DeltaScale - 1f) > kEpsilon)
        {
            ScreenZoom?.Invoke(screenTransformGesture.DeltaScale);
        }

        if (Math.Abs(screenTransformGesture.DeltaRotation) < kEpsilon) return;
        ScreenRotate?.Invoke(screenTransformGesture.ScreenPosition, screenTransformGesture.DeltaRotation);
    }

    private void EmitTransformCompletedEvent()
    {
        // Uses the gesture's deltas at completion, with the same filters as the move events.
        if (!Vector3Ext.Approximately(screenTransformGesture.DeltaPosition, Vector3.zero))
        {
            ScreenPanCompleted?.Invoke(screenTransformGesture.ScreenPosition, screenTransformGesture.DeltaPosition);
        }

        if (Math.Abs(screenTransformGesture.DeltaScale - 1f) > kEpsilon)
        {
            ScreenZoomCompleted?.Invoke(screenTransformGesture.DeltaScale);
        }

        if (Math.Abs(screenTransformGesture.DeltaRotation) < kEpsilon) return;
        ScreenRotateCompleted?.Invoke(screenTransformGesture.DeltaRotation);
    }

    private void EmitOneTapEvent()
    {
        ScreenClick?.Invoke(oneTapGesture.ScreenPosition);
    }

    #endregion

    private void OnEnable()
    {
        // Handlers are attached only to the gestures that are assigned, and OnDisable detaches the
        // same ones.
        if (screenTransformGesture != null)
        {
            screenTransformGesture.TransformStarted += ScreenTransformStartedHandler;
            screenTransformGesture.Transformed += ScreenTransformedHandler;
            screenTransformGesture.TransformCompleted += ScreenTransformCompletedHandler;
        }

        if (oneTapGesture != null)
        {
            oneTapGesture.Tapped += OneTapHandler;
        }
    }

    private void OnDisable()
    {
        if (screenTransformGesture != null)
        {
            screenTransformGesture.TransformStarted -= ScreenTransformStartedHandler;
            screenTransformGesture.Transformed -= ScreenTransformedHandler;
            screenTransformGesture.TransformCompleted -= ScreenTransformCompletedHandler;
        }

        if (oneTapGesture != null)
        {
            oneTapGesture.Tapped -= OneTapHandler;
        }
    }

    private void Update()
    {
        if (!isCheckScreenEdge) return;
        CheckScreenEdge();
    }

    void CheckScreenEdge()
    {
        var edgeThresholds = GetEdgeThresholds();
        var mousePosition = Input.mousePosition;
        var isInEdge = CheckInEdge(mousePosition, edgeThresholds);
        
        // ScreenEdge fires on every frame the pointer is in the band; ScreenEdgeLeave fires once,
        // on the first frame after it leaves.
        if (isInEdge)
        {
            ScreenEdge?.Invoke(GetEdgeVector(mousePosition, edgeThresholds));
        }
        else if (_isPreviousMouseInEdge)
        {
            ScreenEdgeLeave?.Invoke();
        }

        _isPreviousMouseInEdge = isInEdge;
    }

    private Vector4 GetEdgeThresholds()
    {
        // Packs the inner band limits as (left, right, bottom, top); with edgePixels 20 on a
        // 1000x600 screen this gives (20, 980, 20, 580).
        return new Vector4(
            edgePixels, Screen.width - edgePixels,
            edgePixels, Screen.height - edgePixels);
    }

    private static bool CheckInEdge(Vector2 screenPosition, Vector4 edgeThresholds)
    {
        // The comparisons are strict, so a pointer exactly on a limit is not in the edge.
        return screenPosition.x < edgeThresholds.x || screenPosition.x > edgeThresholds.y
                                                   || screenPosition.y < edgeThresholds.z || screenPosition.y > edgeThresholds.w;
    }

    private Vector2 GetEdgeVector(Vector2 screenPosition, Vector4 edgeThresholds)
    {
        var relativePosX = new Vector2(screenPosition.x - edgeThresholds.x, screenPosition.x - edgeThresholds.y);
        var relativePosY = new Vector2(screenPosition.y - edgeThresholds.z, screenPosition.y - edgeThresholds.w);
        // The two differences share a sign only outside the band; inside it their product is zero
        // or negative, and that axis is 0. Outside, the distance past the limit is divided by
        // edgePixels: with the limits above, x 5 gives -15/20 = -0.75 and x 990 gives 10/20 = 0.5.
        var x = relativePosX.x * relativePosX.y <= 0 ? 0 :
            relativePosX.x < 0 ? relativePosX.x / edgePixels : relativePosX.y / edgePixels;
        var y = relativePosY.x * relativePosY.y <= 0 ? 0 :
            relativePosY.x < 0 ? relativePosY.x / edgePixels : relativePosY.y / edgePixels;
        // A pointer more than edgePixels past a limit, such as one off screen, is capped at -1 or
        // 1.
        x = Mathf.Clamp(x, -1, 1);
        y = Mathf.Clamp(y, -1, 1);

        return new Vector2(x, y);
    }
    #endregion

    #region Constant Values
    /// <summary>
    /// Tolerance for the zoom and rotation checks.
    /// </summary>
    private const float kEpsilon = 0.001f;

    private enum InputState
    {
        Canceled, Began, Moving, Ended
    }
    #endregion
}
