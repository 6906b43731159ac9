/*
 * A vertical list that instantiates prefabs, scales them to the list width less a horizontal
 * margin, and stacks them downward by setting each item's anchored Y. Each add lowers the rect's
 * bottom offset so its height covers all items. ClearList restores the offsets captured by
 * InitProperties, which must run before any add or clear.
 */
#region

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

#endregion

public class ListViewSimple : ListView
{
    [FormerlySerializedAs("MARGIN_H_PERCENT")] public float marginHPercent = 0.15f;

    private readonly List<GameObject> _items = new List<GameObject>();

    public override void ClearList()
    {
        base.ClearList();

        foreach (var go in _items)
        {
            Destroy(go);
        }

        _listviewRect.offsetMin = new Vector2(_listviewRect.offsetMin.x, _listviewInitBottom);
        _listviewRect.offsetMax = new Vector2(_listviewRect.offsetMax.x, _listviewInitTop);

        _listviewRect.anchoredPosition = Vector2.zero;
        _currentItemCount = 0;
    }

    public override void AddToList(string resourcePath, object data)
    {
        var prefab = (GameObject)Singleton<ResourcesManager>.Instance.GetResources(resourcePath);
        var go = Instantiate(prefab, new Vector3(_listviewX, _listviewY), prefab.transform.rotation);

        var goRect = (RectTransform)go.transform;

        var goW = _listviewW * (1 - marginHPercent);
        var rect = goRect.rect;
        // Example: a 600-wide list, margin 0.15 and a 300x150 prefab give width 510 and height
        // 600/300*150*0.85 = 255.
        var goH = _listviewW / rect.width * rect.height * (1 - marginHPercent);

        goRect.sizeDelta = new Vector2(goW, goH);

        // Centre of the new item, one item height below the previous one: the second 255-tall item
        // sits at -127.5 - 255 = -382.5.
        var goY = -goH / 2 - _currentItemCount * goH;

        _currentItemCount++;
        var resizeH = _currentItemCount * goH;

        _listviewRect.offsetMin = new Vector2(_listviewRect.offsetMin.x, -resizeH);

        go.transform.SetParent(listview);
        go.transform.localScale = Vector3.one;
        goRect.anchoredPosition = new Vector2(goRect.anchoredPosition.x, goY);

        if (GetOnItemAddedCallback() != null)
        {
            EmitOnAdded(go, data, _currentItemCount);
        }

        _items.Add(go);
    }

    public virtual void InitProperties()
    {
        _listviewRect = (RectTransform)listview;
        _listviewInitBottom = _listviewRect.offsetMin.y;
        _listviewInitTop = _listviewRect.offsetMax.y;

        var listviewPosition = listview.position;
        _listviewX = listviewPosition.x;
        _listviewY = listviewPosition.y;

        var rect = _listviewRect.rect;
        _listviewW = rect.width;
        // Moved up by half the height; new items are instantiated at this point before being
        // reparented.
        _listviewY += rect.height / 2;
    }
}
