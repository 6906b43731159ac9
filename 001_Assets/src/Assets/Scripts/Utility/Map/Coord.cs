/*
 * Abstract base wrapping a Vector2 position, with conversions to Unity vectors and an angle to
 * another Coord through HexConvertUtils.
 */
using UnityEngine;

public abstract class Coord
{
    protected Vector2 _coord;

    public Coord()
    {
        _coord = new Vector2(0, 0);
    }

    public Coord(float x, float y)
    {
        _coord = new Vector2(x, y);
    }

    public Coord(Vector2 vec2)
    {
        _coord = vec2;
    }

    public Coord(Vector3 vec3)
    {
        // Unity's Vector3-to-Vector2 conversion drops z.
        _coord = vec3;
    }

    public static explicit operator Vector2(Coord coord)
    {
        return coord._coord;
    }

    /// <summary>
    /// Converting back to Vector3 is implicit and sets z to 0, while getting a Vector2 needs an
    /// explicit cast.
    /// </summary>
    public static implicit operator Vector3(Coord coord)
    {
        return coord._coord;
    }

    public float Angle(Coord toCoord)
    {
        return HexConvertUtils.Angle(_coord, toCoord._coord);
    }

    public Vector3 ToVector3()
    {
        return _coord;
    }

    public Vector2 ToVector2()
    {
        return _coord;
    }

    public override string ToString()
    {
        return _coord.ToString();
    }
}
