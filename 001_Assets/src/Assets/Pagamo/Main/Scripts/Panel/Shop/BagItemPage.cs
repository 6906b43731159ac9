/*
 * Fills its frames in order with one page of items. There must be at least as many frames as
 * items, and frames past the item count are left unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

public class BagItemPage : MonoBehaviour
{
    public List<BagItemFrame> itemFrames;
    private List<BackpackItem> _items;

    public void SetItems(object items)
    {
        _items = (List<BackpackItem>)items;

        for (var i = 0; i < _items.Count; i++)
        {
            itemFrames[i].SetItem(_items[i]);
        }
    }
}
