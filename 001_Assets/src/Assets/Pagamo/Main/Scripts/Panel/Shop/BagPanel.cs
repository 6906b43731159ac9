/*
 * Shows the user's backpack items of one kind as swipeable pages. AnimationShowPanel rebuilds the
 * pages from UserManager for the requested kind, then grows the current page from zero scale.
 * AnimationHidePanel shrinks the current page and then deactivates the panel. Each rebuild removes
 * every page, creates ceil(count / pageCount) page prefabs, hands each page its slice of items,
 * and returns to the first page.
 */
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.CustomPlugins.Async;
using UniRx.Async;
using UnityEngine;

public class BagPanel : MonoBehaviour, IItemPanel
{
    /// <summary>
    /// Items per page; must not exceed the number of BagItemFrames in the page prefab.
    /// </summary>
    public int pageCount = 9;
    public float animationDuration = 0.2f;

    /// <summary>
    /// Passed to SetScale to mean "closed", which scales the current page to zero.
    /// </summary>
    private const bool ScaleClose = false;
    private const string ItemPath = "Prefabs/Shop/ItemsPage";

    public string currentKind;
    public SwipePage swipePage;
    private List<BackpackItem> _items;
    private bool _isInitialized;

    private void Start()
    {
        Initialize();
    }

    /// <summary>
    /// Initialize BagPanel
    /// </summary>
    public void Initialize()
    {
        if (_isInitialized)
        {
            return;
        }

        swipePage.Initialize();
        SetScale(ScaleClose);

        _isInitialized = true;
    }

    /// <summary>
    /// Set all item to BagPanel
    /// </summary>
    public void SetItems(object items)
    {
        _items = (List<BackpackItem>)items;

        // This is a ceiling division. For example, 20 items with pageCount 9 gives 2 with
        // remainder 2, so 3 pages.
        var pageNumber = _items.Count / pageCount;
        if (_items.Count % pageCount != 0)
        {
            pageNumber++;
        }

        swipePage.RemoveAllPages();

        // An empty bag still gets one empty page, so GetCurrentPage has a page to show and
        // animate.
        if (pageNumber == 0)
        {
            AddNewPage();
        }
        else
        {
            for (var i = 0; i < pageNumber; i++)
            {
                AddNewPage();
            }
        }

        // Each slice is given to the page with the same index.
        var itemPages = _items.SplitList(pageCount);

        for (var i = 0; i < itemPages.Count; i++)
        {
            swipePage.GetPage(i).GetComponent<BagItemPage>().SetItems(itemPages[i]);
        }

        swipePage.SetToFirstPage();
    }

    /// <summary>
    /// Add a page and initialize it
    /// </summary>
    private void AddNewPage()
    {
        var itemPage = ResourcesManager.Instance.GetResources(ItemPath) as GameObject;
        var page = Instantiate(itemPage);
        swipePage.AddPage(page);
    }

    /// <summary>
    /// Show item panel in current position
    /// </summary>
    public async UniTask AnimationShowPanel(string kind)
    {
        // Init page first assure current page is available
        InitPage(kind);

        // With no current page, the panel is neither shown nor animated.
        var currentPage = swipePage.GetCurrentPage();
        if (currentPage == null)
        {
            return;
        }

        ShowBagPanel();
        // The page starts at zero scale so the tween grows it to full size.
        SetScale(ScaleClose);
        await currentPage.transform.DOScale(Vector3.one, animationDuration)
            .SetEase(Ease.OutFlash);
    }

    /// <summary>
    /// Hide item panel in current position
    /// </summary>
    public async UniTask AnimationHidePanel()
    {
        var currentPage = swipePage.GetCurrentPage();
        if (currentPage == null)
        {
            return;
        }

        await currentPage.transform.DOScale(Vector3.zero, animationDuration)
            .SetEase(Ease.InExpo);

        // The panel is deactivated only after the shrink tween finishes.
        HideBagPanel();
    }

    /// <summary>
    /// 更新目前選擇類別的page
    /// </summary>
    public void UpdateItems()
    {
        // Rebuilds pages for the last shown kind and resets to the first page. ModalSell calls
        // this after a sale.
        InitPage(currentKind);
    }

    private void InitPage(string kind)
    {
        currentKind = kind;
        SetItems(UserManager.Instance.CurrentGc().GetBackpackItemsByKind(kind));
    }

    private void ShowBagPanel()
    {
        gameObject.SetActive(true);
    }

    private void HideBagPanel()
    {
        gameObject.SetActive(false);
    }

    private void SetScale(bool isOpen)
    {
        var currentPage = swipePage.GetCurrentPage();
        if (currentPage == null)
        {
            return;
        }

        currentPage.transform.localScale = isOpen ? Vector3.one : Vector3.zero;
    }
}
