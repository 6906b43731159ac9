/*
 * Tracks the four map-pixel corners of a camera's view and a heading, and derives width, height
 * and center from those corners.
 */
using UnityEngine;

public class CameraViewPort
{
    public const int BoundaryNum = 4;

	public const int BottomLeft = 0;
	public const int TopLeft = 1;
	public const int BottomRight = 2;
	public const int TopRight = 3;

    private readonly PixCoord[] _boundaries;

    public CameraViewPort()
    {
        _boundaries = new PixCoord[BoundaryNum];
        Direction = 0;
    }

    public float Width {
        get { return (_boundaries[BottomRight] - _boundaries[BottomLeft]).magnitude; }
    }

    public float Height {
        get { return (_boundaries[TopLeft] - _boundaries[BottomLeft]).magnitude; }
    }

    public PixCoord Center {
        get { return (_boundaries[BottomLeft] + _boundaries[TopRight])/2f; }
    }

    public float Direction { get; private set; }


    public PixCoord[] GetBoundaries()
    {
        // Returns the internal array itself, so writes by callers change this viewport.
        return _boundaries;
    }

    public void UpdateBoundaries(Camera camera)
    {
        if (camera == null) return;

        for (var i = 0; i <= 1; i++) {
            for (var j = 0; j <= 1; j++) {
                // The index is 2*i + j, with i as viewport x and j as viewport y: (0,0) gives 0
                // BottomLeft, (0,1) gives 1 TopLeft, (1,0) gives 2 BottomRight and (1,1) gives 3
                // TopRight.
                _boundaries[2*i + j] = MapUtils.ViewportToMapPixCoord(camera, new Vector2(i, j));
            }
        }
    }

	public void UpdateDirection(float direction)
	{
        // The C# remainder keeps the sign: 450 becomes 90 and -90 stays -90.
        Direction = direction % 360f;
	}
}
