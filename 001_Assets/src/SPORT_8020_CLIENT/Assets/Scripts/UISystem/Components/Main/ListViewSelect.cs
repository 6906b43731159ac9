/*
 * A vertical list built on ListViewSimple that pads the content above and below by half the
 * viewport's spare height, so the first and last items can sit centred in the viewport. Items are
 * positioned by hand inside the list rect, whose bottom offset is lowered with each add. SetToItem
 * jumps, and ScrollToItem animates, to line up a chosen item, counted from 1, with the viewport.
 * InitProperties must run first to read the base geometry and the viewport height.
 */
#region

using System.Collections.Generic;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;

#endregion

public class ListViewSelect : ListViewSimple
{
    public RectTransform viewPort;

    public float scrollTime = 0.1f;

    private readonly List<GameObject> _listItemObjects = new List<GameObject>();

    private float _viewPortH;
    private float _listItemW;
    private float _listItemH;
    private float _marginTopBottom;

    public override void AddToList(string resourcePath, object data)
    {
        var listItem = LoadListItem(resourcePath);
        var go = listItem.gameObject;

        _listItemObjects.Add(go);

        ResizeListItem(listItem);
        CalcTopBottomMargin();

        // Example: a 500 viewport and 100-tall items give a 200 margin, so the third item (count
        // 2) sits at -200 - 50 - 200 = -450.
        var goY = -_marginTopBottom + -_listItemH / 2f - _currentItemCount * _listItemH;

        _currentItemCount++;
        // With three such items the list becomes 3*100 + 2*200 = 700 tall.
        var resizeH = _currentItemCount * _listItemH + 2 * _marginTopBottom;

        _listviewRect.offsetMin = new Vector2(_listviewRect.offsetMin.x, -resizeH);

        go.transform.SetParent(listview);
        go.transform.localScale = Vector3.one;

        listItem.anchoredPosition = new Vector2(listItem.anchoredPosition.x, goY);

        if (GetOnItemAddedCallback() != null)
        {
            EmitOnAdded(go, data, _currentItemCount);
        }
    }

    public override void ClearList()
    {
        base.ClearList();

        foreach (var go in _listItemObjects)
        {
            Destroy(go);
        }

        _listItemObjects.Clear();
    }

    /// <summary>
    /// Takes the same 1-based order that EmitOnAdded reports, and returns null outside the range.
    /// </summary>
    public GameObject GetItem(int itemOrder)
    {
        var targetIndex = itemOrder - 1;

        if (targetIndex < 0 || targetIndex >= _listItemObjects.Count)
        {
            return null;
        }

        return _listItemObjects[targetIndex];
    }

    public void SetToItem(int itemOrder)
    {
        var targetPosition = CalcItemPosition(itemOrder);
        SetListViewRectPosition(targetPosition);
    }

    public async UniTask ScrollToItem(int itemOrder)
    {
        var startPosition = _listviewRect.anchoredPosition;
        var targetPosition = CalcItemPosition(itemOrder);
        await Singleton<AnimationUtil>.Instance.AnimateMoveSmooth(startPosition, targetPosition, scrollTime, SetListViewRectPosition);
    }

    private Vector2 CalcItemPosition(int itemOrder)
    {
        // The target moves by one item height for each later item. Example: with a 700-tall list,
        // a 500 viewport, a 200 margin and 100-tall items, item 1 gives -350 + 250 - 250 = -350.
        var targetPositionY = -(_listviewRect.rect.height / 2) + (_marginTopBottom + _listItemH / 2 + (itemOrder - 1) * _listItemH) - viewPort.rect.height / 2;
        return new Vector2(_listviewRect.anchoredPosition.x, targetPositionY);
    }

    private void SetListViewRectPosition(Vector3 position)
    {
        _listviewRect.anchoredPosition = position;
    }

    private RectTransform LoadListItem(string resourcePath)
    {
        var prefab = (GameObject)Singleton<ResourcesManager>.Instance.GetResources(resourcePath);
        var go = Instantiate(prefab, new Vector3(_listviewX, _listviewY), prefab.transform.rotation);

        return (RectTransform)go.transform;
    }

    private void ResizeListItem(RectTransform listItem)
    {
        // Width loses marginHPercent of the list width, and height keeps the prefab's aspect ratio
        // at that same reduced width.
        _listItemW = _listviewW * (1 - marginHPercent);

        var rect = listItem.rect;
        _listItemH = _listviewW / rect.width * rect.height * (1 - marginHPercent);
        listItem.sizeDelta = new Vector2(_listItemW, _listItemH);
    }

    private void CalcTopBottomMargin()
    {
        // Recomputed on every add from the newest item's height.
        _marginTopBottom = (_viewPortH - _listItemH) / 2;
    }

    public override void InitProperties()
    {
        base.InitProperties();
        
        if (viewPort != null)
        {
            _viewPortH = viewPort.rect.height;
        }
    }
}
