/*
 * A ScrollRect that pages through its content's children one viewport at a time, vertically or
 * horizontally as isVertical says. Pages are held in _pages; the content is sized to the active
 * page count times the viewport size, and page i sits at normalized position i/(n-1). When a drag
 * ends, OnEndDrag compares the scroll position with the current page's position to pick a target.
 * MoveToPage tweens there over 0.25 s, blocks other moves until it finishes, then invokes the
 * callbacks added with AddOnSwipeDone, while SetToPage jumps without animation. Initialize runs
 * once and must come before AddPage or CalculateContentSize, which read the viewport rect.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DG.Tweening.CustomPlugins.Async;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// attach this script to your page swipe controller
/// </summary>
public class SwipePage : ScrollRect
{
    /// <summary>
    /// true is vertical scroll
    /// false is horizontal scroll
    /// </summary>
    public bool isVertical;
    
    /// <summary>
    /// This is the fraction of the page spacing a drag must pass to change page, limited to 0.3 to
    /// 0.5 in the Inspector.
    /// </summary>
    [Range(0.3f, 0.5f)]
    [SerializeField]
    private float swipeThresholdProportion = 0.35f;

    public bool isElastic = true;

    public int CurrentPageIndex { get; private set; }
    public int CreatedPageCount => _pages.Count;

    /// <summary>
    /// Movement bounds use this active count, while GetPage and GetCurrentPage index the full
    /// _pages list.
    /// </summary>
    public int ActivePageCount
    {
        get { return _pages.Count(page => page.activeSelf); }
    }

    public bool IsCurrentPageIndexInActiveRange
    {
        get { return IsValidPageIndex(CurrentPageIndex); }
    }

    private static int FirstPageIndex
    {
        get { return 0; }
    }

    private int LastPageIndex
    {
        get { return ActivePageCount - 1; }
    }

    private int PrevPageIndex
    {
        get { return CurrentPageIndex - 1; }
    }

    private int NextPageIndex
    {
        get { return CurrentPageIndex + 1; }
    }

    private bool HasNextPage
    {
        get { return NextPageIndex < ActivePageCount; }
    }

    private bool HasPrevPage
    {
        get { return PrevPageIndex >= 0; }
    }

    private bool HasActivePage
    {
        get { return ActivePageCount > 0; }
    }

    private bool HasOneActivePage
    {
        get { return ActivePageCount == 1; }
    }

    private float NormalizedItemOffset
    {
        // This is the normalized spacing between pages, 0.25 for 5 active pages; with one page it
        // would divide by zero, so callers check for a single page first.
        get { return 1f / (ActivePageCount - 1); }
    }

    private readonly List<GameObject> _pages = new List<GameObject>();

    private RectTransform _viewportRect;
    private bool _isInitialized;
    private bool _isSwiping;

    public delegate void OnSwipeDone(int idx);

    private event OnSwipeDone OnSwipeDoneCallback;

    private bool IsValidPageIndex(int index)
    {
        return index >= FirstPageIndex && index <= LastPageIndex;
    }

    private void Start()
    {
        base.Start();
        Initialize();
    }

    public override void OnEndDrag(UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (!HasActivePage)
            return;

        // if there is only one page, snap back to itself
        if (HasOneActivePage)
        {
            MoveToPage(FirstPageIndex);
            return;
        }

        // With 5 pages on page 1 (0.25), half spacing is 0.125 and the threshold is 0.0875. A
        // scroll of 0.35 moves to page 2, 0.3 snaps back, and 0.6 goes through the branch below.
        float scrollValue = isVertical ? verticalNormalizedPosition : horizontalNormalizedPosition;
        float currentItemOffset = NormalizedItemOffset * CurrentPageIndex;
        float offset = scrollValue - currentItemOffset;

        float halfItemOffSet = NormalizedItemOffset / 2;

        // still in range of current item
        if (Mathf.Abs(offset) < halfItemOffSet)
        {
            float swipeThresholdOffset = NormalizedItemOffset * swipeThresholdProportion;

            // over swipe threshold
            if (Mathf.Abs(offset) > swipeThresholdOffset)
            {
                int swipeToIndex = offset > 0 ? NextPageIndex : PrevPageIndex;
                MoveToPage(swipeToIndex);
            }

            // don't reach swipe threshold
            // snap back to its original position
            else
            {
                MoveToPage(CurrentPageIndex);
            }
        }
        // over halfway of next/prev item
        else
        {
            // This rounds scrollValue/spacing to the nearest page: 0.6 gives (4.8+1)/2 = 2.9,
            // which truncates to 2. Overscroll past the last page yields an invalid index that
            // MoveToPage ignores.
            int index = (int) ((scrollValue / halfItemOffSet + 1) / 2);
            MoveToPage(index);
        }
    }

    public void Initialize()
    {
        if (_isInitialized)
            return;

        _viewportRect = viewport.GetComponent<RectTransform>();

        if (isElastic)
            movementType = isElastic ? MovementType.Elastic : MovementType.Clamped;

        if (content.childCount != 0)
        {
            // Children present at this point become the first pages, in hierarchy order.
            for (int i = 0, childCount = content.childCount; i < childCount; i++)
            {
                _pages.Add(content.GetChild(i).gameObject);
            }

            CalculateContentSize();
        }

        _isInitialized = true;
    }

    public void AddOnSwipeDone(OnSwipeDone callback)
    {
        OnSwipeDoneCallback += callback;
    }

    public void AddPage(GameObject go)
    {
        _pages.Add(go);
        go.SetParent(content.gameObject);
        CalculateContentSize();
    }

    public void RemoveAllPages()
    {
        RemoveLastPages(CreatedPageCount);
    }

    public void HideAllPage()
    {
        if (CreatedPageCount == 0)
            return;

        foreach (var page in _pages)
        {
            page.SetActive(false);
        }
    }

    public void CalculateContentSize()
    {
        Rect rect = _viewportRect.rect;
        float width = ActivePageCount * rect.width; // horizontal width
        float height = ActivePageCount * rect.height; // vertical height
        content.GetComponent<RectTransform>().sizeDelta = new Vector2(
            isVertical ? rect.width : width,
            isVertical ? height : rect.height);

        foreach (GameObject page in _pages)
        {
            page.transform.localScale = Vector3.one;
        }
    }

    public GameObject GetCurrentPage()
    {
        // Returns null when no page is active.
        return ActivePageCount > 0 ? _pages[CurrentPageIndex] : null;
    }
    
    public GameObject GetPage(int index)
    {
        return _pages[index];
    }

    public void MoveToNext()
    {
        MoveToPage(HasNextPage ? NextPageIndex : CurrentPageIndex);
    }

    public void MoveToPrevious()
    {
        MoveToPage(HasPrevPage ? PrevPageIndex : CurrentPageIndex);
    }

    public async void MoveToPage(int index)
    {
        // A request made during an animation is dropped, including one from a drag end.
        if (_isSwiping)
            return;

        if (!IsValidPageIndex(index))
            return;

        _isSwiping = true;

        // The index changes before the tween, so CurrentPageIndex reports the target while moving.
        CurrentPageIndex = index;

        float scrollValue = ActivePageCount == 1 ? 0 : NormalizedItemOffset * index;

        if (isVertical)
        {
            await DOTweenModuleUI.DOVerticalNormalizedPos(this, scrollValue, 0.25f);
        }
        else
        {
            await DOTweenModuleUI.DOHorizontalNormalizedPos(this, scrollValue, 0.25f);
        }

        _isSwiping = false;

        HandleSwipeDone(index);
    }

    public void SetToFirstPage()
    {
        SetToPage(FirstPageIndex);
    }

    /// <summary>
    /// snap to exact position
    /// no DOTween animation covered
    /// </summary>
    private void SetToPage(int index)
    {
        if (!IsValidPageIndex(index))
            return;

        CurrentPageIndex = index;

        float scrollValue = ActivePageCount == 1 ? 0 : NormalizedItemOffset * index;

        if (isVertical)
        {
            verticalNormalizedPosition = scrollValue;
        }
        else
        {
            horizontalNormalizedPosition = scrollValue;
        }
    }

    /// <summary>
    /// Pages are taken from the end and destroyed, then the content is resized once.
    /// </summary>
    private void RemoveLastPages(int count = 1)
    {
        if (count == 0)
            return;

        for (var i = 0; i < count; i++)
        {
            GameObject page = _pages[_pages.Count - 1];
            _pages.Remove(page);
            Destroy(page);
        }

        CalculateContentSize();
    }

    private void HandleSwipeDone(int index)
    {
        OnSwipeDoneCallback?.Invoke(index);
    }
}
