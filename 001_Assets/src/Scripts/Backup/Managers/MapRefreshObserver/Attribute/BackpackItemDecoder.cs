/*
 * Turns each object in a map-refresh backpack list into a BackpackItem, keeping list order. An
 * empty list gives an empty result.
 */
using System;
using System.Collections.Generic;

public class BackpackItemDecoder : IDecode<List<object>, BackpackItemAttr>
{

  public BackpackItemAttr Decode(List<object> jsonData)
  {
    BackpackItemAttr result = new BackpackItemAttr();
    // Every element must be an object with id, count, count_in_bag, monster_id and
    // gamecharacter_id, or the cast or the key lookup throws.
    foreach (Dictionary<string,object> currentBackpackItemInfo in jsonData)
    {
      BackpackItem backpackItem = new BackpackItem() {
        id = Convert.ToInt32(currentBackpackItemInfo["id"]),
        count = Convert.ToInt32(currentBackpackItemInfo["count"]),
        countInBag = Convert.ToInt32(currentBackpackItemInfo["count_in_bag"]),
        monsterId = Convert.ToInt32(currentBackpackItemInfo["monster_id"]),
        gamecharacterId = Convert.ToInt32(currentBackpackItemInfo["gamecharacter_id"])
      };
      result.backpackItems.Add(backpackItem);
    }
    
    return result;
  }
}
