/// <summary>
/// Map bounds, distance, refresh interval and centre cell from a map refresh. The bounds hold whole
/// numbers produced by MapSettingDecoder.
/// </summary>
public class MapSettingAttr : IAttribute {
  
  public float top { get; set; }
  public float bottom { get; set; }
  public float left { get; set; }
  public float right { get; set; }
  public int distance { get; set; }
  public int refresh_interval { get; set; }
  public int center_cell_x { get; set; }
  public int center_cell_y { get; set; }
}
