/*
 * Implements each decode method by building a new decoder for that call and returning its result,
 * behind a lazily created shared instance. Observers call these methods from their Update to turn
 * raw refresh data into attribute objects.
 */
using System.Collections.Generic;

/// <summary>
/// 使用「抽象工廠模式」產生 「解析器」（等同於 ATL 函式) 依照不同 遊戲事件 執行不同的 解析器
/// 回傳值改為 「解析後的資料」，供 MapRefreshObserver 從  MapRefreshFactory 直接取得資訊後，
/// 直接塞值 and 執行相關函式~
/// </summary>
public class MapRefreshFactory : IMapRefreshFactory
{
  private static MapRefreshFactory _mapInfo;
  public static MapRefreshFactory Instance
  {
    get
    {
      if (_mapInfo != null)
      {
        return _mapInfo;
      }

      _mapInfo = new MapRefreshFactory();
      return _mapInfo;
    }
  }

  public override PetInfoAttr DecodePetInfo(Dictionary<string, object> jsonData)
  {
    // A new PetInfoDecoder per call matters because that decoder fills and returns one object it
    // owns, so each call returns a distinct PetInfoAttr.
    var s = new PetInfoDecoder();
    // ReSharper disable once Unity.IncorrectType
    return s.Decode(jsonData);
  }

  public override StaticMessagesAttr DecodeStaticMessages(List<object> jsonData)
  {
    var s = new StaticMessagesDecoder();
    return s.Decode(jsonData);
  }

  public override HexagonDataAttr DecodeHexagonData(List<object> jsonData)
  {
    var s = new HexagonDataDecoder();
    return s.Decode(jsonData);
  }

  public override GamecharacterAttr DecodeGamecharacter(Dictionary<string, object> jsonData,object  left_gift_quota)
  {
    var s = new GamecharacterDecoder();
    var result = s.Decode(jsonData);
    // Convert.ToInt32 turns a null quota into 0 and a value such as 3.0 into 3.
    result.left_gift_quota = System.Convert.ToInt32(left_gift_quota);
    return result;
  }

  public override BackpackItemAttr DecodeBackpackItem(List<object> jsonData)
  {
    var s = new BackpackItemDecoder();
    return s.Decode(jsonData);
  }

  public override MapSettingAttr DecodeMapSetting(Dictionary<string, object> jsonData)
  {
    var s = new MapSettingDecoder();
    return s.Decode(jsonData);
  }
}
