/*
 * Plain data holder with no behaviour: three untyped object lists, one string id and two integer
 * ids.
 */
using System.Collections.Generic;

/// <summary>
/// 一個玩家的六角獸資訊
/// </summary>
public class HexagonDtatAttrBase
{
  public List<object> data;
  public List<object> gcInfo;
  public List<object> hexInfo;
  public string gcId;
  public int cellId;
  public int characterId;
}
