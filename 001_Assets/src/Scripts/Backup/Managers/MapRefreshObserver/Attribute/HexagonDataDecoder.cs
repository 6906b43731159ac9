/*
 * Converts a map refresh's hexagon_change list into an array of entries in the same order, reading
 * the ids from the first inner list of each entry.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 使用「解析器模式」從map/refresh 回覆中，解析出有關 六角獸資訊的資料
/// </summary>
public class HexagonDataDecoder : IDecode<List<object>, HexagonDataAttr>
{
    public HexagonDataAttr  Decode(List<object> jsonData) {
      HexagonDataAttr result = new HexagonDataAttr();
      // The array is sized first, so an empty input returns a zero-length array rather than null.
      result.hexagonDtatAttrs = new HexagonDtatAttrBase[jsonData.Count];
      
      if (jsonData.Count <= 0)
      {
        return result;
      }
   
      for (var i = 0; i < jsonData.Count; i++)
      {
        HexagonDtatAttrBase hexagonDtatAttr = new HexagonDtatAttrBase();
        hexagonDtatAttr.data = (List<object>) jsonData[i];
        // Each entry has the form [gcInfo, hexInfo]. For example, gcInfo ["7", 3, 2] gives gcId
        // "7", cellId 3 and characterId 2.
        hexagonDtatAttr.gcInfo = (List<object>) hexagonDtatAttr.data[0];
        hexagonDtatAttr.hexInfo = (List<object>) hexagonDtatAttr.data[1];
        hexagonDtatAttr.gcId = hexagonDtatAttr.gcInfo[0].ToString();
        hexagonDtatAttr.cellId = Convert.ToInt32(hexagonDtatAttr.gcInfo[1]);
        hexagonDtatAttr.characterId = Convert.ToInt32(hexagonDtatAttr.gcInfo[2]);
        
        result.hexagonDtatAttrs[i] = hexagonDtatAttr;
      }

      return result;
    }
}
