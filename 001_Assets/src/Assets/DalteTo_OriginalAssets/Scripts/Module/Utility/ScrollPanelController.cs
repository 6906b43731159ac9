/*
 * Keeps a pool of scroll item objects: each InitScrollPanelItem call activates the item at the
 * given index, cloning the first item under the same parent when needed, and passes it with its
 * data to the callback, while CloseSurplusItem hides every item past the last index set.
 */
using System.Collections.Generic;

using UnityEngine;

public class ScrollPanelController : MonoBehaviour
{
    public delegate void InitItemDetailEvent(GameObject item, System.Object data);

    public List<GameObject> scrollItems;
    private int lastItemIndex = 0;

    public void InitScrollPanelItem(int index, System.Object data, InitItemDetailEvent callback)
    {
        lastItemIndex = index;
        // Only one clone is added per call, so each index may be at most the current pool size, as
        // a loop counting up from 0 gives.
        if (lastItemIndex + 1 > scrollItems.Count)
        {
            GameObject item = GameObject.Instantiate(scrollItems[0]);
            item.SetParent(scrollItems[0].transform.parent.gameObject);
            scrollItems.Add(item);
        }

        scrollItems[index].SetActive(true);
        callback(scrollItems[index], data);
    }

    public void CloseSurplusItem()
    {
        for (int i = lastItemIndex + 1; i < scrollItems.Count; i++)
            scrollItems[i].SetActive(false);
    }
}
