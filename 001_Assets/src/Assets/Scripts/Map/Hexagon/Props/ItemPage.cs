/*
 * Fills the slots in order from the list; slots past the end of the list are hidden.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemPage : MonoBehaviour
{
  public List<ItemFrame> items;

  public void SetItems(List<BackpackItem> backpackItems)
  {
    for (var i = 0; i < items.Count; i++)
    {
      if (i >= backpackItems.Count)
      {
        items[i].HideItem();
        continue;
      }

      items[i].SetItem(backpackItems[i]);
    }
  }
}
