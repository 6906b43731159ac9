/*
 * Pixel-space counterpart of HexCoord. It follows the same pattern of operators that return new
 * instances built from the underlying vector, and adds rotation and conversion back to hex space
 * through HexConvertUtils.
 */
using UnityEngine;

// PixelCoordinate
public class PixCoord : Coord
{
  public PixCoord () { }

  public PixCoord (float hx, float hy) : base (hx, hy) { }

  public PixCoord (Vector2 vec2) : base (vec2) { }

  public PixCoord (Vector3 vec3) : base (vec3) { }

  public PixCoord (HexCoord hexCoord)
  {
    // Uses Hex2Pixel with no spacing argument. HexCoord.ToPix(distance) is the version that
    // applies one.
    var pixCoordConvertToVector2 = HexConvertUtils.Hex2Pixel(hexCoord);
    _coord = pixCoordConvertToVector2;
  }

  public static implicit operator PixCoord (Vector2 vec2) => new PixCoord (vec2);

  public static implicit operator PixCoord (Vector3 vec3) => new PixCoord (vec3);

  public static explicit operator PixCoord (HexCoord hexCoord) => new PixCoord (hexCoord);

  public float x => _coord.x;

  public float y => _coord.y;

  public float magnitude => _coord.magnitude;

  public PixCoord round => new PixCoord (HexConvertUtils.Round (_coord));

  public static PixCoord operator + (PixCoord coord1, PixCoord coord2) => (PixCoord) (coord1._coord + coord2._coord);

  public static PixCoord operator - (PixCoord coord1, PixCoord coord2) => (PixCoord) (coord1._coord - coord2._coord);

  public static PixCoord operator * (PixCoord coord, float num) => (PixCoord) (coord._coord * num);

  public static PixCoord operator * (Quaternion quaternion, PixCoord coord) => (PixCoord) (quaternion * (Vector3) coord);

  public static PixCoord operator / (PixCoord coord, float num) => (PixCoord) (coord._coord / num);

  public PixCoord Translate (PixCoord t) => this + t;

  /// <summary>
  /// The angle is in degrees about the z axis, so (1, 0) rotated by 90 gives about (0, 1).
  /// </summary>
  public PixCoord Rotate (float angle) => (PixCoord) (Quaternion.Euler (0, 0, angle) * (Vector3) _coord);

  public HexCoord ToHex () => (HexCoord) this;

  public HexCoord ToHex (float distance)
  {
    // Uses Pixel2Hex with the given cell spacing, as the counterpart of HexCoord.ToPix(distance).
    var vec = HexConvertUtils.Pixel2Hex(this, distance);
    return new HexCoord (vec);
  }
}
