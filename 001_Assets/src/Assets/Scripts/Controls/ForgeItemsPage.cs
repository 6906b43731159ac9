/*
 * Fills one forge page's fixed frames in order from a recipe list, closes the frames beyond the
 * list, then shows the page.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ForgeItemsPage : MonoBehaviour
{
    public List<ForgeItemFrame> itemFrames;
    private List<Recipe> _items;

    /// <summary>
    /// 設定這個頁面的物件
    /// </summary>
    /// <param name="items"></param>
    public void SetItems(object items, EventHandler onChooseRecipeHandler)
    {
        // The cast throws if items is not a List<Recipe>.
        _items = (List<Recipe>)items;

        // e.g. 9 frames and 4 recipes fill frames 0-3 and close 4-8; recipes beyond the frame
        // count are not shown.
        for (int i = 0; i < itemFrames.Count; i++)
        {
            if (i < _items.Count)
            {
                itemFrames[i].SetItem(_items[i], onChooseRecipeHandler);
            }
            else
            {
                itemFrames[i].SetClose();
            }
        }
        gameObject.SetActive(true);
    }
        
}
