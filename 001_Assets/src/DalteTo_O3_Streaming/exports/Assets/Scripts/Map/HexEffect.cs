using UnityEngine;

/// <summary>
/// Describes which effect plays on a hex and how its placement radius is laid out.
/// </summary>
public class HexEffect {
  /// <summary>
  /// 爆炸類型
  /// </summary>
  public enum EffectType {
    Nothing = 0,
    Water = 1,
    Flame = 2,
    Explode = 3,
    Ui = 4,
    Attack = 5,
    Sink = 6,
    Fire = 7,
    /// <summary>
    /// Unknown sits outside the zero-based sequence so it never collides with a real type.
    /// </summary>
    Unknown = -1,
  }

  /// <summary>
  /// 半徑特效類型
  /// </summary>
  public enum PlaceType {
    Radial = 0,
    Round = 1,
    Point = 2,
    Unknown = -1,
  }
  /// <summary>
  /// 爆炸位置選取形式
  /// </summary>
  public enum PlaceWay {
    Choice = 0, Local = 1
  }
  /// <summary>
  /// 爆炸類型
  /// </summary>
  public EffectType effectType { get; private set; }
  /// <summary>
  /// 半徑特效類型
  /// </summary>
  public PlaceType placeType { get; private set; }
  /// <summary>
  /// 半徑特效從哪個半徑開始產生
  /// </summary>
  public int placeStart { get; private set; }
  /// <summary>
  /// 半徑特效半徑距離
  /// </summary>
  public int placeDistance { get; private set; }
  /// <summary>
  /// 半徑特效大小
  /// </summary>
  public float placeZoomSize { get; private set; }

  /// <summary>
  /// 爆炸位置選取形式
  /// </summary>
  public PlaceWay selectPosType { get; private set; }

  /// <summary>
  /// 半徑特效
  /// </summary>
  /// <param name="effectType">爆炸類型</param>
  /// <param name="placeType">半徑特效類型</param>
  /// <param name="placeStart">半徑特效從哪個半徑開始產生</param>
  /// <param name="placeDistance">半徑特效半徑距離</param>
  /// <param name="placeZoomSize">半徑特效大小</param>
  /// <param name="selectPosType">爆炸位置選取形式, 預設為跟著人物位置爆炸</param>
  public HexEffect (EffectType effectType, PlaceType placeType, int placeStart, int placeDistance,
    float placeZoomSize = 20.0f, PlaceWay selectPosType = PlaceWay.Choice) {
    this.effectType = effectType;
    this.placeType = placeType;
    this.placeStart = placeStart;
    this.placeDistance = placeDistance;
    this.placeZoomSize = placeZoomSize;
    this.selectPosType = selectPosType;
  }

  /// <summary>
  /// Only the type is set, so placeType is Radial, selectPosType is Choice, and start, distance and
  /// size are all zero.
  /// </summary>
  public HexEffect (EffectType effectType) {
    this.effectType = effectType;
  }

}
