/*
 * Adds a vertical or horizontal layout group to the list transform and resizes its own
 * RectTransform so the content spans all items along the chosen axis. InitProperties takes effect
 * only once: it captures the list's width, height and position, then pins its anchors to the
 * top-left corner. AddToList scales each prefab to fill the cross axis while keeping its aspect
 * ratio. It then sets the total length to the item count times the newest item's length.
 */
#region

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

#endregion

public class ListViewLayout : ListView
{
    public bool isVertical;

    private readonly List<GameObject> _items = new List<GameObject>();

    private bool _isInitialized;

    public override void ClearList()
    {
        _currentItemCount = 0;

        foreach (var go in _items)
        {
            Destroy(go);
        }

        gameObject.transform.DestroyChildren();
    }

    public override void AddToList(string resourcePath, object data)
    {
        var prefab = Singleton<ResourcesManager>.Instance.GetResources(resourcePath);
        var go = (GameObject)Instantiate(prefab);

        var goRect = (RectTransform)go.transform;

        if (isVertical)
        {
            var goW = _listviewW;
            var rect = goRect.rect;
            // Example: a 600-wide list and a 300x150 prefab give 600x300 per item; after the
            // second add this object becomes 600x600.
            var goH = _listviewW / rect.width * rect.height;

            goRect.sizeDelta = new Vector2(goW, goH);

            _currentItemCount++;
            var resizeH = _currentItemCount * goH;
            // The total multiplies the newest item's height by the count, so it matches the
            // content only when every item has the same height.
            GetComponent<RectTransform>().sizeDelta = new Vector2(_listviewW, resizeH);

            go.transform.SetParent(gameObject.transform);
        }
        else
        {
            var goH = _listviewH;
            var rect = goRect.rect;
            var goW = _listviewH / rect.height * rect.width;

            goRect.sizeDelta = new Vector2(goW, goH);

            _currentItemCount++;
            var resizeW = _currentItemCount * goW;
            GetComponent<RectTransform>().sizeDelta = new Vector2(resizeW, _listviewH);

            go.transform.SetParent(gameObject.transform);
        }

        if (GetOnItemAddedCallback() != null)
        {
            EmitOnAdded(go, data, _currentItemCount);
        }

        go.transform.localScale = Vector3.one;

        _items.Add(go);
    }

    public virtual void InitProperties()
    {
        // initialize only once
        if (_isInitialized)
        {
            return;
        }
        
        // Sits inside the one-time guard, so the layout group is added only once.
        CheckAndSetLayout();

        ClearList();

        _listviewRect = (RectTransform)listview;
        _listviewInitBottom = _listviewRect.offsetMin.y;
        _listviewInitTop = _listviewRect.offsetMax.y;

        var listviewPosition = listview.position;
        _listviewX = listviewPosition.x;
        _listviewY = listviewPosition.y;

        var rect = _listviewRect.rect;
        _listviewW = rect.width;
        _listviewH = rect.height;

        // With both anchors at the same point, sizeDelta equals the rect's actual size, which
        // SetSize relies on.
        _listviewRect.anchorMax = new Vector2(0, 1);
        _listviewRect.anchorMin = new Vector2(0, 1);

        _isInitialized = true;
    }

    private void CheckAndSetLayout()
    {
        HorizontalOrVerticalLayoutGroup layout;
        
        if (isVertical)
        {
            layout = listview.gameObject.AddComponent<VerticalLayoutGroup>();
        }
        else
        {
            layout = listview.gameObject.AddComponent<HorizontalLayoutGroup>();
        }
        
        layout.spacing = 0;
    }
    
    public void SetSize(Vector2 size)
    {
        listview.GetComponent<RectTransform>().sizeDelta = size;
    }
}
