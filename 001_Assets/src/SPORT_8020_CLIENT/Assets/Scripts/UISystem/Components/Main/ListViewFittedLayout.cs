/*
 * Stacks instantiated prefabs with a VerticalLayoutGroup added to its own object, and raises a
 * LayoutElement's minimum height to fit them. InitList must run first to capture the list rect and
 * its starting offsets. ClearList destroys the items, restores those offsets and reapplies the
 * layout settings. The prefab loaded by the first AddToList is cached until the next clear, so
 * every item in one fill comes from that first resource path.
 */
#region

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

#endregion

public class ListViewFittedLayout : ListView
{
    private readonly List<GameObject> _listItems = new List<GameObject>();

    private GameObject _listItemPrefab;
    private VerticalLayoutGroup _verticalLayoutGroup;
    private LayoutElement _layoutElement;

    public virtual void InitList()
    {
        InitProperties();
        InitLayoutComponents();
    }

    public override void ClearList()
    {
        base.ClearList();
        ClearListItems();
        ClearListProperties();
        InitLayoutComponents();
    }

    public override void AddToList(string resourcePath, object data)
    {
        var go = CreateListItem(resourcePath);
        var goRect = (RectTransform)go.transform;
        UpdateLayout(goRect);

        goRect.localScale = Vector3.one;

        if (GetOnItemAddedCallback() != null)
        {
            // The order passed is the count after incrementing, so the first item reports 1.
            EmitOnAdded(go, data, _currentItemCount);
        }
    }

    private void InitProperties()
    {
        _listviewRect = (RectTransform)listview;
        _listviewInitBottom = _listviewRect.offsetMin.y;
        _listviewInitTop = _listviewRect.offsetMax.y;
    }

    private void InitLayoutComponents()
    {
        // Components are added only when missing, so repeated clears reuse the existing ones.
        if (_verticalLayoutGroup == null)
        {
            _verticalLayoutGroup = gameObject.AddComponent<VerticalLayoutGroup>();
        }

        if (_layoutElement == null)
        {
            _layoutElement = gameObject.AddComponent<LayoutElement>();
        }

        _verticalLayoutGroup.childForceExpandWidth = true;
        _verticalLayoutGroup.childForceExpandHeight = true;
        _layoutElement.minHeight = 0;
    }

    private GameObject CreateListItem(string resourcePath)
    {
        if (_listItemPrefab == null)
        {
            // Later paths are ignored until ClearListItems drops this cache.
            _listItemPrefab = (GameObject)Singleton<ResourcesManager>.Instance.GetResources(resourcePath);
        }

        var go = Instantiate(_listItemPrefab, Vector3.zero, _listItemPrefab.transform.rotation);
        go.transform.SetParent(listview);

        _listItems.Add(go);
        _currentItemCount++;

        return go;
    }

    private void UpdateLayout(Transform listItemRect)
    {
        var viewportWidth = _listviewRect.sizeDelta.x;
        var iconSize = ((RectTransform)listItemRect).sizeDelta;

        var iconWidth = iconSize.x;
        var iconHeight = iconSize.y;

        // Item height is scaled to the list width with the prefab's aspect ratio kept. Example: a
        // 200x100 prefab in a 600-wide list gives 300 per item, so with three items minHeight
        // becomes 900.
        var iconActualHeight = viewportWidth / iconWidth * iconHeight;
        // _currentItemCount already includes the new item, because CreateListItem incremented it.
        var minIconsHeight = _currentItemCount * iconActualHeight;

        _layoutElement.minHeight = minIconsHeight;
    }

    private void ClearListItems()
    {
        foreach (var go in _listItems)
        {
            Destroy(go);
        }

        _listItems.Clear();
        _currentItemCount = 0;
        _listItemPrefab = null;
    }

    private void ClearListProperties()
    {
        _listviewRect.offsetMin = new Vector2(_listviewRect.offsetMin.x, _listviewInitBottom);
        _listviewRect.offsetMax = new Vector2(_listviewRect.offsetMax.x, _listviewInitTop);

        _listviewRect.anchoredPosition = Vector2.zero;
    }
}
