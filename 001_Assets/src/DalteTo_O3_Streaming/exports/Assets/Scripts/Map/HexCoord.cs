/*
 * Stores a coordinate in hexagon space and provides the grid math for it: arithmetic, neighbor
 * lookup, hex distance, and conversion to and from PixCoord through HexConvertUtils. Each operator
 * works on the underlying _coord vector and wraps the result back through the Vector2 conversion,
 * so every result is a new HexCoord and no operand is changed. Translate and Rotate convert to
 * pixel space, apply the PixCoord operation there, and convert back.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// HexagonCoordinate
public class HexCoord : Coord
{
  public HexCoord () { }

  public HexCoord (float hx, float hy) : base (hx, hy) { }

  public HexCoord (Vector2 vec2) : base (vec2) { }

  public HexCoord (Vector3 vec3) : base (vec3) { }

  /// <summary>
  /// Uses Pixel2Hex with no spacing argument. Use PixCoord.ToHex(distance) when a cell spacing must
  /// be applied.
  /// </summary>
  public HexCoord (PixCoord pixCoord)
  {
    var hexCoordConvertToVector2 = HexConvertUtils.Pixel2Hex(pixCoord);
    _coord = hexCoordConvertToVector2;
  }

  public static implicit operator HexCoord (Vector2 vec2) => new HexCoord (vec2);

  public static implicit operator HexCoord (Vector3 vec3) => new HexCoord (vec3);

  public static explicit operator HexCoord (PixCoord pixCoord) => new HexCoord (pixCoord);

  public float hx => _coord.x;

  public float hy => _coord.y;

  public float x => _coord.x;

  public float y => _coord.y;

  public float slope => _coord.y / _coord.x;

  public HexCoord round => new HexCoord (HexConvertUtils.Round (_coord));

  /// <summary>
  /// The cast truncates toward zero instead of rounding, so (1.7, -1.2) keys as (1, -1). Use round
  /// first if the value may be fractional.
  /// </summary>
  public (int key1, int key2) key => ((int) _coord.x, (int) _coord.y);

  public static readonly IEnumerable<HexCoord> Directions = new [] {
    new HexCoord (0, -1), new HexCoord (1, -1), new HexCoord (1, 0),
    new HexCoord (0, 1), new HexCoord (-1, 1), new HexCoord (-1, 0)
  };

  public static readonly HexCoord Zero = new HexCoord (0, 0);

  public static HexCoord operator + (HexCoord coord1, HexCoord coord2) => (HexCoord) (coord1._coord + coord2._coord);

  public static HexCoord operator - (HexCoord coord1, HexCoord coord2) => (HexCoord) (coord1._coord - coord2._coord);

  public static HexCoord operator * (HexCoord coord, float num) => (HexCoord) (coord._coord * num);

  public static HexCoord operator / (HexCoord coord, float num) => (HexCoord) (coord._coord / num);

  /// <summary>
  /// Scales a hex difference into a vector: x by distance·√3/2 and y by distance. For example, diff
  /// (1, 0) with distance 10 gives about (8.66, 0).
  /// </summary>
  public static Vector2 DistanceVector (HexCoord diff, float distance) {
    var vx = distance * 0.5f * Mathf.Sqrt (3);
    var vy = distance;
    return new Vector2 (vx * diff.x, vy * diff.y);
  }

  public static Vector2 DistanceVector (HexCoord from, HexCoord to, float distance) => DistanceVector (to - from, distance);

  /// <summary>
  /// Takes the largest of the three axis differences, where the third axis is -(hx+hy). For
  /// example, (0,0) to (2,-1) gives max(1, 2, 1) = 2.
  /// </summary>
  public static float Distance (HexCoord from, HexCoord to)
    => Mathf.Max (
      Mathf.Abs (to.hy - from.hy),
      Mathf.Abs (to.hx - from.hx),
      Mathf.Abs (from.hx + from.hy - to.hx - to.hy)
    );

  /// <summary>
  /// Mathf.Approximately keeps float noise from the conversions from breaking equality.
  /// </summary>
  public bool EqualTo (HexCoord coord) => Mathf.Approximately (hx, coord.hx) && Mathf.Approximately (hy, coord.hy);

  public bool NotEqualTo (HexCoord coord) => !EqualTo (coord);

  public HexCoord Translate (PixCoord t) => (HexCoord) ((PixCoord) this).Translate (t);

  public HexCoord Rotate (float angle) => (HexCoord) ((PixCoord) this).Rotate (angle);

  public PixCoord ToPix () => (PixCoord) this;

  public PixCoord ToPix (float distance)
  {
    var vec = HexConvertUtils.Hex2Pixel(this, distance);
    return new PixCoord (vec);
  }

  /// <summary>
  /// Adds the six Directions offsets in order. ToArray makes the result a fixed snapshot.
  /// </summary>
  public IEnumerable<HexCoord> Neighbors () => Directions.Select (hc => hc + (HexCoord) _coord).ToArray ();
}
