/*
 * Reads the game-character fields from a refresh's gc_data object and leaves left_gift_quota at 0.
 */
using System;
using System.Collections.Generic;
using Models;

/// <summary>
/// 使用「解析器模式」從map/refresh 回覆中，解析出有關 遊戲角色資訊的資料
/// </summary>
public class GamecharacterDecoder : IDecode<Dictionary<string,object>, GamecharacterAttr>
{
    public GamecharacterAttr  Decode(Dictionary<string,object> jsonData) {

      var result = new GamecharacterAttr();
      result.level = Convert.ToInt32(jsonData["level"]);
      result.exp = Convert.ToInt32(jsonData["exp"]);
      // quota and money are parsed from their text form, and float.Parse uses the current culture.
      result.quota = float.Parse(jsonData["quota"].ToString());
      result.money = long.Parse(jsonData["money"].ToString());
      result.in_holiday_mode = bool.Parse(jsonData["in_holiday_mode"].ToString());
      // A room_id of 0 becomes -1, while a value such as 12 stays 12. novice_protection is mapped
      // the same way.
      result.room_id = (Convert.ToInt32(jsonData["room_id"]) == 0) ? -1 : Convert.ToInt32(jsonData["room_id"]);
      result.novice_protection = (Convert.ToInt32(jsonData["novice_protection"]) == 0) ? -1 : Convert.ToInt32(jsonData["novice_protection"]);
      
      return result;
    }
}
