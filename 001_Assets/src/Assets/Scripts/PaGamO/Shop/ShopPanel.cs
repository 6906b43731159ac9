/*
 * Builds the shop's swipeable pages from a monster list, pageCount monsters per page, and plays
 * the current page's hide and show animations when the shown kind changes. Initialize loads the
 * released items once. AnimationShowPanel rebuilds every page for a kind before animating.
 * AnimationHidePanel leaves the panel inactive with the first page reset to zero scale, ready for
 * the next show.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

public class ShopPanel : MonoBehaviour, IItemPanel
{
    private const string ItemPagePath = "Prefabs/Shop/ShopItemsPage";
    public int pageCount = 9;
    public SwipePage swipePage;
    private List<Monster> _monsters;

    private bool _isInitialized;

    void Start()
    {
        Initialize();
    }

    public void Initialize()
    {
        // Guarded so that calls from both this Start and the screen's Start run the setup only
        // once.
        if (_isInitialized)
        {
            return;
        }

        swipePage.Initialize();
        SetItems(PropsManager.Instance.GetReleasedShopItems());

        _isInitialized = true;
    }

    public void SetItems(object items)
    {
        // Items arrive untyped through the panel interface and must be a List<Monster>.
        _monsters = (List<Monster>)items;

        // Rounds up: 20 monsters with pageCount 9 give 2 full pages plus a remainder of 2, so 3
        // pages. An empty list still gets one page so that a current page always exists.
        int totalPage = _monsters.Count / pageCount;
        if (_monsters.Count % pageCount != 0) totalPage++;

        swipePage.RemoveAllPages();

        if(totalPage == 0)
        {
            AddNewPage();
        }
        else
        {
            for (int i = 0; i < totalPage; i++)
            {
                AddNewPage();
            }
        }

        var monsterPage = CommonUtil.SplitList(_monsters, pageCount);
        for (int i = 0; i < monsterPage.Count; i++)
        {
            var page = swipePage.GetPage(i);
            page.GetComponent<ShopItemPage>().SetItems(monsterPage[i]);
        }
    }

    private void AddNewPage()
    {
        GameObject newPage = Instantiate(ResourcesManager.Instance.GetResources(ItemPagePath)) as GameObject;
        swipePage.AddPage(newPage);
    }

    private ShopItemPage _shopItemPage;

    //Hide Animation
    public async UniTask AnimationHidePanel()
    {
        //UI->Item slide 이벤트가 시작시 잠시 Swipe page가 null이 되면서 에러 발생 -> try catch 로 예외 처리
        try
        {
            _shopItemPage = swipePage.GetCurrentPage().GetComponent<ShopItemPage>();
            await _shopItemPage.HideAnimation();
            swipePage.gameObject.SetActive(false);

            // The page just hidden is restored to full scale before the swipe moves away. The
            // first page is then shrunk so the next show grows it from zero.
            _shopItemPage.ShowAllItems();
            swipePage.SetToFirstPage();
            _shopItemPage = swipePage.GetCurrentPage().GetComponent<ShopItemPage>();
            _shopItemPage.HideAllItems();
        }
        catch
        {
        }
    }

    //Show Animation
    public async UniTask AnimationShowPanel(string kind)
    {
        //UI->Item slide 이벤트가 시작시 잠시 Swipe page가 null이 되면서 에러 발생 -> try catch 로 예외 처리
        try
        {
            SetItems(PropsManager.Instance.GetShopItemsByKind(kind));
            _shopItemPage = swipePage.GetCurrentPage().GetComponent<ShopItemPage>();
            _shopItemPage.HideAllItems();
            swipePage.gameObject.SetActive(true);
            await _shopItemPage.ShowAnimation();
        }
        catch
        {
        }
    }
}
