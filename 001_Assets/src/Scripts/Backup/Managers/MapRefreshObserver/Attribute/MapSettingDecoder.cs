/*
 * Builds a MapSettingAttr from a parsed JSON dictionary by reading eight fixed keys: four edges as
 * floats and four settings as integers.
 */
using System;
using System.Collections.Generic;

public class MapSettingDecoder : IDecode<Dictionary<string,object>, MapSettingAttr>
{
    public MapSettingAttr  Decode(Dictionary<string,object> jsonData) {
        var result = new MapSettingAttr();
        
        // A missing key throws KeyNotFoundException, and a null value converts to zero.
        result.top = Convert.ToSingle(jsonData["top"]);
        result.bottom = Convert.ToSingle(jsonData["bottom"]);
        result.left = Convert.ToSingle(jsonData["left"]);
        result.right =  Convert.ToSingle(jsonData["right"]);
        // Convert.ToInt32 rounds fractional values to the nearest even integer, so 2.5 becomes 2
        // and 3.5 becomes 4.
        result.distance = Convert.ToInt32(jsonData["distance"]);
        result.refresh_interval = Convert.ToInt32(jsonData["refresh_interval"]);
        result.center_cell_x = Convert.ToInt32(jsonData["center_cell_x"]);
        result.center_cell_y = Convert.ToInt32(jsonData["center_cell_y"]);
        return result;
    }
}
