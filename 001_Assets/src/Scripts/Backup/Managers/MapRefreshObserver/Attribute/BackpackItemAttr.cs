/*
 * Collects the backpack items decoded from one map refresh; the list starts empty.
 */
using System.Collections.Generic;

public class BackpackItemAttr: IAttribute {
    
    public List<BackpackItem> backpackItems = new List<BackpackItem>();
}
