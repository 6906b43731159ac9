/*
 * Copies the eight map_setting fields into a MapSettingAttr; every key must be present.
 */
using System;
using System.Collections.Generic;

public class MapSettingDecoder : IDecode<Dictionary<string,object>, MapSettingAttr>
{
    public MapSettingAttr  Decode(Dictionary<string,object> jsonData) {
        var result = new MapSettingAttr();
        
        // The edges pass through Convert.ToInt32 before being stored in float properties, so a
        // numeric value such as 12.5 rounds to even and becomes 12.
        result.top = Convert.ToInt32(jsonData["top"]);
        result.bottom = Convert.ToInt32(jsonData["bottom"]);
        result.left = Convert.ToInt32(jsonData["left"]);
        result.right =  Convert.ToInt32(jsonData["right"]);
        result.distance = Convert.ToInt32(jsonData["distance"]);
        result.refresh_interval = Convert.ToInt32(jsonData["refresh_interval"]);
        result.center_cell_x = Convert.ToInt32(jsonData["center_cell_x"]);
        result.center_cell_y = Convert.ToInt32(jsonData["center_cell_y"]);
        return result;
    }
}
