/*
 * Holds map bounds and cell spacing. CreateFromJson fills only the seven raw fields through
 * System.Convert, so values may arrive as any convertible type, and a missing key throws
 * KeyNotFoundException. cellDistance, oceanGridDistance, width, height and the HexCoord fields
 * keep their defaults until assigned.
 */
using System.Collections.Generic;

public class MapSetting {
  public float top { get; set; }
  public float bottom { get; set; }
  public float left { get; set; }
  public float right { get; set; }

  public int distance { get; set; }
  public int center_cell_x { get; set; }
  public int center_cell_y { get; set; }

  public float cellDistance { get; set; }
  public float oceanGridDistance { get; set; }

  public float width { get; set; }
  public float height { get; set; }
  public HexCoord centerCell { get; set; }
  public HexCoord topLeftCell { get; set; }
  public HexCoord bottomRightCell { get; set; }

  public static MapSetting CreateFromJson (Dictionary<string, object> jsonData) {
    return new MapSetting {
      top = (float) System.Convert.ToSingle (jsonData["top"]),
      bottom = (float) System.Convert.ToSingle (jsonData["bottom"]),
      left = (float) System.Convert.ToSingle (jsonData["left"]),
      right = (float) System.Convert.ToSingle (jsonData["right"]),
      distance = System.Convert.ToInt32 (jsonData["distance"]),
      center_cell_x = System.Convert.ToInt32 (jsonData["center_cell_x"]),
      center_cell_y = System.Convert.ToInt32 (jsonData["center_cell_y"])
    };
  }
}
