/*
 * Lays out instantiated prefabs in one row inside the container given to SetListViewContainer,
 * which must be called before AddToList because it measures the rect and the cell width. Each item
 * gets a third of the measured width and is anchored at left-middle. It is positioned by its count
 * unless a parent HorizontalLayoutGroup places it. The container widens with every addition until
 * ClearList restores it.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 水平ListView
/// </summary>
public class ListViewHorizontal : ListView
{
    private const int MaxItemCountPerPage = 3;
        
    // 每個cell的寬度
    private float _contentWidth;
    private bool _isInitialized;

    /// <summary>
    /// Only the first call measures; later calls replace listview but keep the rect and width taken
    /// from the first container.
    /// </summary>
    public void SetListViewContainer(Transform listViewContainer)
    {
        listview = listViewContainer;
        InitProperties();
    }

    public override void ClearList()
    {
        base.ClearList();

        // Revert right and left anchor offset
        _listviewRect.offsetMin = new Vector2(_listviewInitLeft, _listviewRect.offsetMin.y);
        // AddToList grows the container through sizeDelta, so restoring the offsets read in
        // InitProperties undoes that growth.
        _listviewRect.offsetMax = new Vector2(_listviewInitRight, _listviewRect.offsetMax.y);

        listview.DestroyChildren();

        _itemCountPerPage = -1;
        _currentItemCount = 0;
    }

    public override void AddToList(string resourcePath, object data)
    {
        var listItem =
            Instantiate(Singleton<ResourcesManager>.Instance.GetResources(resourcePath) as GameObject, listview, true);
            
        RectTransform listItemRect = listItem.GetComponent<RectTransform>();
        KeepItemRatio(listItemRect);
        
        // The zero height is left to the AspectRatioFitter set above, which derives height from
        // this width.
        listItemRect.sizeDelta = new Vector2(_contentWidth, 0);

        // item的水平位置計算(以中點位置為準)
        // if listview有加上layout component則不需去修改item的位置, 將由layout component決定之
        if (GetComponentInParent<HorizontalLayoutGroup>() == null)
        {
            // Centers are measured from the left anchor: with a 300-wide container each cell is
            // 100 wide, so the third item (count 2) sits at 50 + 200 = 250.
            listItem.transform.localPosition =
                new Vector3(
                    _contentWidth / 2 + _contentWidth * _currentItemCount,
                    0,
                    0);
        }

        listItem.transform.localScale = Vector3.one;

        _currentItemCount++;

        // listview的水平長度依據item數量隨時更新
        _listviewRect.sizeDelta = new Vector2(_contentWidth * _currentItemCount, _listviewRect.rect.height);

        // The count passed on is 1-based, since it was incremented above.
        if (GetOnItemAddedCallback() != null) EmitOnAdded(listItem, data, _currentItemCount);
    }
    
    private void InitProperties()
    {
        // 初始化LV
        if (_isInitialized) return;
        
        _listviewRect = (RectTransform) listview;
        _listviewInitLeft = _listviewRect.offsetMin.x;
        _listviewInitRight = _listviewRect.offsetMax.x;

        var listviewPos = listview.position;
        _listviewX = listviewPos.x;
        _listviewY = listviewPos.y;
            
        var listviewRect = _listviewRect.rect;
        _listviewH = listviewRect.height;
        _listviewW = listviewRect.width;

        _contentWidth = _listviewW / MaxItemCountPerPage;
        
        // LV pos偏向右上角代表pos=(0, 0), 故須右下移一半長寬的距離
        _listviewY += listviewRect.height * GetCanvasScale().y / 2;
        _listviewX -= _listviewRect.rect.width * GetCanvasScale().x / 2;
        
        SetDefaultAnchor(_listviewRect);

        _isInitialized = true;
    }

    private static void KeepItemRatio(RectTransform listItem)
    {
        SetDefaultAnchor(listItem);
        var aspectRatio = listItem.gameObject.GetComponent<AspectRatioFitter>();
        
        if (aspectRatio == null)
        {
            aspectRatio = listItem.gameObject.AddComponent<AspectRatioFitter>();
        }
        
        aspectRatio.aspectMode = AspectRatioFitter.AspectMode.WidthControlsHeight;
    }

    private static void SetDefaultAnchor(RectTransform rect)
    {
        rect.anchorMax = new Vector2(0, 0.5f);
        rect.anchorMin = new Vector2(0, 0.5f);
    }
}
