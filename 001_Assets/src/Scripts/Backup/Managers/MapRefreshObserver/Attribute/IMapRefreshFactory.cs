/*
 * Declares one decode method per map-refresh section, taking a dictionary for a JSON object and a
 * list for an array. DecodeGamecharacter also takes leftGiftQuota, which lies outside gc_data.
 */
using System.Collections.Generic;
/// <summary>
/// 使用「抽象工廠模式」產生 「解析器」（等同於 ATL 函式) 依照不同 遊戲事件 執行不同的 解析器
/// </summary>
public abstract class IMapRefreshFactory
{

  public abstract PetInfoAttr DecodePetInfo(Dictionary<string, object> jsonData);
  public abstract StaticMessagesAttr  DecodeStaticMessages(List<object> jsonData);
  public abstract HexagonDataAttr DecodeHexagonData(List<object> jsonData);
  public abstract GamecharacterAttr DecodeGamecharacter(Dictionary<string, object> jsonData,object leftGiftQuota);
  public abstract BackpackItemAttr DecodeBackpackItem(List<object> jsonData);
  public abstract MapSettingAttr DecodeMapSetting(Dictionary<string, object> jsonData);
}
