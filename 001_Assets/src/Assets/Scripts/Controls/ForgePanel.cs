/*
 * Shows the craftable recipes of one kind across swipeable pages of nine slots. Init stores the
 * click handler and plays the hide animation on the current page, then AnimationShowPanel rebuilds
 * the pages. InitPage filters recipe monsters by kind and collects the recipe for each. SetItems
 * sizes the page set, and UpdateItemInformation passes each nine-recipe chunk to its
 * ForgeItemsPage. The current page's scale is set to zero before the panel is shown, so
 * ScaleBounce grows it into view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Linq;
using UniRx.Async;

/// <summary>
/// 鍛造面板
/// </summary>
public class ForgePanel : MonoBehaviour,IItemPanel
{
    public const bool ScaleOpen = true;
    public const bool ScaleClose = false;

    public const int ItemCountPerPage = 9; //固定每頁 9 個配方

    public const string ForgePagePath = "Prefabs/Forge/ForgePage";

    public float animationDuration = 0.3f;

    public SwipePage swipePage;
    private List<Recipe> _items;
    private EventHandler _onChooseRecipeHandler;

    public async void Initialize()
    {
        swipePage.Initialize();
    }

    /// <summary>
    /// 初始化
    /// </summary>
    public async void Init(EventHandler onChooseRecipeHandler, string currentType)
    {
        gameObject.SetActive(false);
        _onChooseRecipeHandler = onChooseRecipeHandler;
        await AnimationHidePanel();
        await AnimationShowPanel(currentType);
    }

    /// <summary>
    /// 設定頁面及物件
    /// </summary>
    public void SetItems(System.Object items)
    {
        _items = (List<Recipe>) items;
        // e.g. 20 recipes give 20/9 = 2 pages plus one more for the remainder of 2, so 3; 18
        // recipes give exactly 2; 0 give 0.
        int pageCount = _items.Count/ItemCountPerPage;

        if (_items.Count % ItemCountPerPage != 0) //若有餘數 則需多一頁 null 的情況
        {
            pageCount++;
        }

        swipePage.HideAllPage();
        // Positive means more pages exist than are needed; zero or negative means that many pages
        // must be instantiated.
        int needAddPageCount = swipePage.CreatedPageCount - pageCount;
        if (needAddPageCount > 0) //原本有幾頁 無需新增幾頁
        {
            for (int i = 0;i < pageCount; i++)
            {
                swipePage.GetPage(0).SetActive(true);
            }
        }
        else
        {
            // e.g. 1 existing page and 3 needed give -2, so two new pages are added.
            needAddPageCount *= -1; //變成正數 方便使用
            for (int i = 0; i < needAddPageCount; i++)
            {
                AddNewPage();
            }
        }

        UpdateItemInformation();
        
    }

    public async UniTask AnimationShowPanel(string kind)
    {
        SetScale(ScaleOpen);
        InitPage(kind);
        SetScale(ScaleClose); //讓 "我們對外顯示" 配方是大到小 符合看左右滑動 
        ShowForgePanel();
        //動畫效果 
        await Singleton<EffectUtil>.Instance.ScaleBounce(swipePage.GetCurrentPage(), animationDuration);
    }

    public async UniTask AnimationHidePanel()
    {
        await Singleton<EffectUtil>.Instance.Scale(swipePage.GetCurrentPage(), animationDuration, ScaleClose);
        HideForgePanel(); //因為battlePanel 設計的問題 可能會造成 連續呼叫動畫會對到同一物件 但不會兼任物件
    }

    /// <summary>
    /// 更新道具圖片
    /// </summary>
    public void UpdateItemInformation()
    {
        // Chunks of nine match ItemCountPerPage, so chunk i lands on page i; SetItems must run
        // first so that a page exists for every chunk.
        var splitItemLists = CommonUtil.SplitList(_items, ItemCountPerPage);
        for (int i = 0; i < splitItemLists.Count; i++)
        {
            swipePage.GetPage(i).GetComponent<ForgeItemsPage>().SetItems(splitItemLists[i], _onChooseRecipeHandler);
        }
        // Recalculated after filling so the swipe content matches the page set.
        swipePage.CalculateContentSize();
    }

    public void ShowForgePanel()
    {
        swipePage.GetCurrentPage().transform.localScale = Vector3.zero;

        gameObject.SetActive(true);
    }

    public void HideForgePanel()
    {
        gameObject.SetActive(false);
    }

    #region 初始化相關

    /// <summary>
    /// 開啓介面的分頁初始化
    /// </summary>
    public void InitPage(string currentType)
    {
        var propFilterList = GetPropFilterList(currentType);
        // A kind other than Terrain or Prop passes a null filter list to GetMonstersByKinds.
        var currentTypeRecipeMonsters = Singleton<PropsManager>.Instance.GetMonstersByKinds(Singleton<ForgeManager>.Instance.GetAllRecipeMonsters(), propFilterList);
       
        var items = new List<Recipe>();
        for (int i = 0; i < currentTypeRecipeMonsters.Count; i++)
        {
            // Monsters that no recipe produces are skipped, and the first matching recipe is used.
            var recipe = Singleton<ForgeManager>.Instance.GetAllRecipes().FirstOrDefault(r => r.resultPropId == currentTypeRecipeMonsters[i].id);
            if (recipe != null)
            {
                items.Add(recipe);
            }

        }
        SetItems(items);
        // Each rebuild returns the view to the first page.
        swipePage.SetToFirstPage();
    }

    public void SetScale(bool isOpen)
    {
        swipePage.GetCurrentPage().transform.localScale = isOpen ? Vector3.one : Vector3.zero;
    }

    /// <summary>
    /// 取得道具的過濾列表
    /// </summary>
    private List<string> GetPropFilterList(string kind)
    {
        switch (kind)
        {
            case "Terrain": return PropsManager.KindsInTerrain;
            case "Prop": return PropsManager.KindsInProp;
        }

        return null;
    }

    private void AddNewPage()
    {
        var page = Instantiate(Singleton<ResourcesManager>.Instance.GetResources(ForgePagePath)) as GameObject;
        swipePage.AddPage(page);
    }

    #endregion

}
