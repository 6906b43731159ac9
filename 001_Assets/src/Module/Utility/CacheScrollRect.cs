/*
 * A ScrollRect that, on every drag, re-evaluates each descendant of content tagged "ScrollItem",
 * including inactive ones. Each item stays active only while its vertical position lies in a band
 * set by the viewport height times cacheSizeFactor. UpdateCache is public, so it can also be run
 * after content changes.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CacheScrollRect : ScrollRect
{
    public float cacheSizeFactor = 1.2f;

    public override void OnDrag(PointerEventData data)
    {
        base.OnDrag(data);
        UpdateCache();
    }

    public void UpdateCache()
    {
        Transform[] scrollItemChildObjects = GetScrollItemsChildren();
        if (scrollItemChildObjects == null)
        {
            return;
        }

        foreach (Transform child in scrollItemChildObjects)
        {
            // Each child is activated first, so the comparison below turns off only those outside
            // the band.
            child.gameObject.SetActive(true);
            bool cacheFlag = ContentChildNeedHide(child);
            if (cacheFlag != child.gameObject.activeSelf)
            {
                child.gameObject.SetActive(cacheFlag);
            }
        }
    }

    private Transform[] GetScrollItemsChildren()
    {
        if (content == null)
        {
            return null;
        }

        return content.GetComponentsInChildren<Transform>(true)
            .Where(c => c.tag == "ScrollItem")
            .ToArray();
    }

    private bool ContentChildNeedHide(Transform child)
    {
        // ContentChildNeedHide returns true inside the band, and true keeps the child active. With
        // a viewport height of 100 and a factor of 1.2, a child stays active when -120 <
        // posOfChildTop < 220.
        float posOfChildTop = child.position.y - ((RectTransform) child).rect.height / 2;
        float heightOfViewPort = ((RectTransform) transform).rect.height;

        return -cacheSizeFactor * heightOfViewPort < posOfChildTop &&
               posOfChildTop < (1 + cacheSizeFactor) * heightOfViewPort;
    }
}
