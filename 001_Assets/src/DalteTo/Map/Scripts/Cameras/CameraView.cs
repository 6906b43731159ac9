/*
 * Every camera change goes through SetView, which stores the zoom size, updates the viewport's
 * direction, places and rotates the camera, recomputes the viewport and raises ViewChangeAsync
 * with its corners. Move and Rotate apply at once and check the lock flags. MoveTo, RotateTo and
 * ZoomTo animate frame by frame through Animate and do not check the lock. ViewChangeCompleteAsync
 * fires after a change ends, for an animation after its last frame. Both events are static, so
 * subscribers hear changes from every instance.
 */
using System;
using System.Linq;
using UniRx.Async;
using UnityEngine;

/// <summary>
/// The map camera: looks down on the map plane (z = 0), moves, rotates about the z axis and zooms (a larger zoom size
/// brings it closer), and tells the map which part of it is in view.
/// </summary>
public class CameraView : Singleton<CameraView>
{
    /// <summary>
    /// Flags combine: All is 7 and blocks all three. Lock replaces the flags rather than adding to
    /// them, so Lock(3) blocks move and rotation but allows zoom.
    /// </summary>
    [Flags]
    public enum CameraLockType
    {
        None = 0,
        Move = 1,
        Rotation = 2,
        Zoom = 4,
        All = Move | Rotation | Zoom
    }

    public delegate void OnViewChange(PixCoord[] viewBoundaries);

    public static event OnViewChange ViewChangeAsync;
    public static event Action ViewChangeCompleteAsync;

    /// <summary>
    /// Widens the cached rectangle on each side by half its own width and height.
    /// </summary>
    private const float CachedViewMargin = 0.5f;
    /// <summary>
    /// Camera z is -ZoomDistance / size: size 12 gives z -10 and size 24 gives -5, which is closer.
    /// </summary>
    private const float ZoomDistance = 120f;

    [SerializeField]
    private Camera mapCamera;

    [SerializeField]
    private float zoomSize = 12f;

    private readonly CameraViewPort _viewPort = new CameraViewPort();
    private CameraLockType _lockType = CameraLockType.None;

    public Camera Camera => mapCamera;

    public float Direction => _viewPort.Direction;

    public HexCoord[] HexBoundaries => GetHexBoundaries(0f);

    public HexCoord[] HexCachedBoundaries => GetHexBoundaries(CachedViewMargin);

    private void Awake()
    {
        if (mapCamera == null)
        {
            mapCamera = new GameObject("MapCamera").AddComponent<Camera>();
        }
        // Keeps the camera's x and y and sets z from zoomSize.
        SetCamera(mapCamera.transform.position, zoomSize);
    }

    public void Lock(CameraLockType lockType = CameraLockType.None)
    {
        _lockType = lockType;
    }

    public void Lock(int lockType)
    {
        Lock((CameraLockType)lockType);
    }

    public void EdgeScroll(bool isEdgeScroll, bool isDragLocked)
    {
        // Each toggle applies only when that child component exists.
        var cameraEdge = GetComponentInChildren<CameraEdge>();
        if (cameraEdge != null) cameraEdge.enabled = isEdgeScroll;
        var cameraDrag = GetComponentInChildren<CameraDrag>();
        if (cameraDrag != null) cameraDrag.enabled = !isDragLocked;
    }

    public async UniTask Move(Vector2 delta)
    {
        if ((_lockType & CameraLockType.Move) != 0) return;
        // Only x and y are taken from the position; z is rebuilt from the zoom.
        SetView((Vector2)mapCamera.transform.position + delta, Direction, zoomSize);
        ViewChangeCompleteAsync?.Invoke();
    }

    public void Rotate(float angle, Vector3 pivot)
    {
        if ((_lockType & CameraLockType.Rotation) != 0) return;
        // Swings the camera's xy position around the pivot: the camera at (10,0) with pivot (0,0)
        // and angle 90 moves to (0,10), and the direction grows by 90.
        var position = pivot + Quaternion.Euler(0f, 0f, angle) * ((Vector3)(Vector2)mapCamera.transform.position - pivot);
        SetView(position, Direction + angle, zoomSize);
        ViewChangeCompleteAsync?.Invoke();
    }

    public UniTask MoveTo(HexCoord hexCoord, float duration)
    {
        Vector2 from = mapCamera.transform.position;
        var to = hexCoord.ToPix().ToVector2();
        // From and to are fixed at the start, so each frame overwrites the position with the
        // interpolated point.
        return Animate(duration, t => SetView(Vector2.Lerp(from, to, t), Direction, zoomSize));
    }

    public UniTask RotateTo(float angle, float duration)
    {
        var from = Direction;
        return Animate(duration, t => SetView(mapCamera.transform.position, Mathf.Lerp(from, angle, t), zoomSize));
    }

    public UniTask ZoomTo(float size, float duration)
    {
        var from = zoomSize;
        return Animate(duration, t => SetView(mapCamera.transform.position, Direction, Mathf.Lerp(from, size, t)));
    }

    public bool IsInsideCameraViewPort(HexCoord hexCoord)
    {
        var bounds = HexBoundaries;
        // The LeftTop slot holds the rectangle's low corner (see GetHexBoundaries); all bounds are
        // inclusive.
        var leftBottom = bounds[(int)GlobalVariables.HexAngle.LeftTop];
        return hexCoord.hx >= leftBottom.hx && hexCoord.hx <= bounds[(int)GlobalVariables.HexAngle.Bottom].hx &&
               hexCoord.hy >= leftBottom.hy && hexCoord.hy <= bounds[(int)GlobalVariables.HexAngle.Top].hy;
    }

    private static async UniTask Animate(float duration, Action<float> step)
    {
        // Steps progress time/duration each frame, and then step(1) lands exactly on the end; a
        // duration of 0 or less runs only step(1).
        for (var time = 0f; time < duration; time += Time.deltaTime)
        {
            step(time / duration);
            await UniTask.DelayFrame(1);
        }
        step(1f);
        ViewChangeCompleteAsync?.Invoke();
    }

    private void SetView(Vector2 lookAt, float direction, float size)
    {
        zoomSize = size;
        // Set before the rotation line, which reads Direction back.
        _viewPort.UpdateDirection(direction);
        SetCamera(lookAt, size);
        mapCamera.transform.rotation = Quaternion.Euler(0f, 0f, Direction);
        // Recomputed after the transform changes, so the corners describe the new view.
        _viewPort.UpdateBoundaries(mapCamera);
        ViewChangeAsync?.Invoke(_viewPort.GetBoundaries());
    }

    private void SetCamera(Vector2 lookAt, float size)
    {
        mapCamera.transform.position = new Vector3(lookAt.x, lookAt.y, -ZoomDistance / size);
    }

    // The hexagons in view as a rectangle of hex coordinates (corners indexed by GlobalVariables.HexAngle, as
    // HexagonBlock reads them: Top = left top, LeftTop = left bottom, Bottom = right bottom), widened by margin views.
    private HexCoord[] GetHexBoundaries(float margin)
    {
        // Recomputed from the camera on every read, so the bounds always describe the current
        // view.
        _viewPort.UpdateBoundaries(mapCamera);
        var corners = _viewPort.GetBoundaries().Select(pixCoord => pixCoord.ToHex()).ToArray();
        var width = corners.Max(c => c.hx) - corners.Min(c => c.hx);
        var height = corners.Max(c => c.hy) - corners.Min(c => c.hy);
        // Corners spanning hx 2.3 to 7.8 give 1 to 9 with margin 0; with margin 0.5 (width 5.5)
        // they give floor(-0.45)-1 = -2 to ceil(10.55)+1 = 12.
        var minX = Mathf.Floor(corners.Min(c => c.hx) - margin * width) - 1f;
        var maxX = Mathf.Ceil(corners.Max(c => c.hx) + margin * width) + 1f;
        var minY = Mathf.Floor(corners.Min(c => c.hy) - margin * height) - 1f;
        var maxY = Mathf.Ceil(corners.Max(c => c.hy) + margin * height) + 1f;

        // Sized by the largest HexAngle value; only the three slots below are filled, and the rest
        // keep their default.
        var boundaries = new HexCoord[Enum.GetValues(typeof(GlobalVariables.HexAngle)).Cast<int>().Max() + 1];
        boundaries[(int)GlobalVariables.HexAngle.Top] = new HexCoord(minX, maxY);
        boundaries[(int)GlobalVariables.HexAngle.LeftTop] = new HexCoord(minX, minY);
        boundaries[(int)GlobalVariables.HexAngle.Bottom] = new HexCoord(maxX, minY);
        return boundaries;
    }
}
