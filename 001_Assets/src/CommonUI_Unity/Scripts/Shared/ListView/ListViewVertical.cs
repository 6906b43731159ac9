/*
 * Stacks instantiated prefabs top-down in a container anchored at top-center, each item taking
 * 1/maxItemCountPerPage of the measured height and a width derived from that height. Measurement
 * happens once, in whichever of Start or SetListViewContainer runs first, so maxItemCountPerPage
 * must be set before then or be followed by UpdateContainerSize. In two-column mode items pair up
 * on one row, left then right, and the container height grows by rows; ClearList switches that
 * mode off again.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 垂直ListView
/// </summary>
public class ListViewVertical : ListView
{
    public const float MarginH = 8;
    public const float PaddingTop = 0;
    public const float PaddingBottom = 0;
    public const int MaxItemCountPerPage = 4;
    /// <summary>
    /// A change only matters if made before the first InitProperties or followed by
    /// UpdateContainerSize.
    /// </summary>
    public int maxItemCountPerPage = MaxItemCountPerPage; // Shadow MaxItemCountPerPage property
    public float paddingTop;
    public float paddingBottom;
    
    // 可能影響listItem橫向寬度算法,因為某些需在同個pos出現兩個listItem
    private bool _isTwoColumn;
    private float _contentHeight;
    private float _quarterWidth;
    private bool _isInitialized;

    #region Api

    public void SetPaddingTop(float padding)
    {
        paddingTop = padding;
    }
        
    public void SetPaddingBottom(float padding)
    {
        paddingBottom = padding;
    }
        
    public void SetMaxItemCountPerPage(int count)
    {
        maxItemCountPerPage = count;
    }

    private void Start()
    {
        InitProperties();
    }

    public void SetListViewContainer(Transform listViewContainer)
    {
        listview = listViewContainer;
        InitProperties();
    }
        
    public void SetTwoColumnMode(bool isTwoColumn = false)
    {
        _isTwoColumn = isTwoColumn;
    }

    public override void ClearList()
    {
        base.ClearList();
        listview.DestroyChildren();
        _itemCountPerPage = -1;
        _currentItemCount = 0;
        // Two-column mode has to be set again after each clear.
        _isTwoColumn = false;
    }

    public override void AddToList(string resourcePath, object data)
    {
        var listItem =
            Instantiate(Singleton<ResourcesManager>.Instance.GetResources(resourcePath) as GameObject, listview, true);
            
        var listItemRect = listItem.GetComponent<RectTransform>();
        KeepItemRatio(listItemRect);
        // The zero width is filled in by the AspectRatioFitter from this height.
        listItemRect.sizeDelta = new Vector2(0, _contentHeight);

        listItem.transform.localScale = Vector3.one;
        
        // item的位置計算(以中點位置為準)
        if (_isTwoColumn)
        {
            // True for counts 1, 3, 5 and so on, the second item of each pair; counts 0 and 1
            // share row 0, with count 0 going left and count 1 going right.
            var isOdd = (_currentItemCount + 1) % 2 == 0;

            var listItemIndex = _currentItemCount / 2;
            
            if (isOdd)
            {
                // With a 400-wide container the quarter width is 100, so the two columns are
                // centered at x = 100 and x = -100 from the top-center anchor.
                listItem.transform.localPosition =
                    new Vector3(
                        _quarterWidth,
                        -(_contentHeight / 2 + _contentHeight * listItemIndex),
                        0);
            }
            else
            {
                listItem.transform.localPosition =
                    new Vector3(
                        -_quarterWidth,
                        -(_contentHeight / 2 + _contentHeight * listItemIndex),
                        0);
            }
        }
        else
        {
            // With height 400 and four items per page each item is 100 tall, so count 2 is
            // centered at y = -(50 + 200) = -250.
            listItem.transform.localPosition =
                new Vector3(
                    0, 
                    -(_contentHeight / 2 + _contentHeight * _currentItemCount), 
                    0);
        }

        _currentItemCount++;

        // listview的垂直長度依據item數量隨時更新
        float height;
        if (_isTwoColumn)
        {
            // Integer division rounds up to whole rows: three items give (3 + 1) / 2 = 2 rows.
            height = ((_currentItemCount + 1) / 2) * _contentHeight;
        }
        else
        {
            height = _currentItemCount * _contentHeight;
        }
                
        _listviewRect.sizeDelta = new Vector2(_listviewRect.sizeDelta.x, height);
                
        if (GetOnItemAddedCallback() != null) EmitOnAdded(listItem, data, _currentItemCount);
    }

    public void InitProperties()
    {
        // 初始化LV
        if (_isInitialized) return;

        _listviewRect = (RectTransform) listview;
        _listviewInitBottom = _listviewRect.offsetMin.y;
        _listviewInitTop = _listviewRect.offsetMax.y;
        var listviewPos = listview.position;
        _listviewX = listviewPos.x;
        _listviewY = listviewPos.y;
        var listviewRect = _listviewRect.rect;
        _listviewW = listviewRect.width;
        _listviewH = listviewRect.height;

        _contentHeight = _listviewH / maxItemCountPerPage;
        _quarterWidth = _listviewW / 4;

        SetDefaultAnchor(_listviewRect);

        // LV pos偏向右上角代表pos=(0, 0), 故須下移一半長寬的距離
        _listviewY += _listviewRect.rect.height * GetCanvasScale().y / 2;
        
        _isInitialized = true;
    }

    // Initial for library's popup usage, for more info: popupList.ShowPopup
    public void UpdateContainerSize(float width, float height)
    {
        _listviewW = width;
        _listviewH = height;
   
        _contentHeight = _listviewH / maxItemCountPerPage;
        _quarterWidth = _listviewW / 4;
    }
    #endregion

    // 保持cell層寬以及高度相同
    private static void KeepItemRatio(RectTransform listItem)
    {
        SetDefaultAnchor(listItem);
        var aspectRatio = listItem.gameObject.GetComponent<AspectRatioFitter>();

        if (aspectRatio == null)
        {
            aspectRatio = listItem.gameObject.AddComponent<AspectRatioFitter>();
        }
            
        aspectRatio.aspectMode = AspectRatioFitter.AspectMode.HeightControlsWidth;
    }
    
    private static void SetDefaultAnchor(RectTransform rect)
    {
        rect.anchorMax = new Vector2(0.5f, 1f);
        rect.anchorMin = new Vector2(0.5f, 1f);
    }
}
