/*
 * Slides the backpack item frame on and off screen and fills its swipe pages with the props usable
 * on the selected hexagon. ShowItemFrame rebuilds the pages through UpdateItems and SetItems
 * before tweening in, and HideItemFrame also closes the description panel. The showing flag makes
 * repeated show or hide calls no-ops. ShowHideItemFrame kills any running sequence, so only the
 * newest tween owns the toggling flag.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DG.Tweening.CustomPlugins.Async;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 管理背包物品清單項目的呈現。
/// </summary>
public class BackpackFrame : MonoBehaviour
{
  private const int DefaultCountPerPage = 8;

  public Button btnBack;

  /// <summary>
  /// 道具可呈現之滑動頁面。
  /// </summary>
  public SwipePage swipePage;

  /// <summary>
  /// 道具頁數之文字。
  /// </summary>
  public Text txtPageCount;

  /// <summary>
  /// 無可使用道具時之提示文字。
  /// </summary>
  public Text txtNoneOfItemTip;

  public ItemDescPanel itemDescPanel;
  public GameObject defaultPage;
  private int _countPerPage;

  // 項目框是否已在畫面中央
  private bool _isItemFrameShowing;

  // 項目框是否正在移動
  private bool _isItemFrameToggling;

  // 目前執行中的項目框移動序列
  private Sequence _itemFrameSequence;

  /// <summary>
  /// 使項目框顯示在螢幕正中央。
  /// </summary>
  public void ShowItemFrame()
  {
    if (_isItemFrameShowing)
    {
      return;
    }

    UpdateItems();

    // 透過Tween將項目框移到中央
    ShowHideItemFrame(true);

    _isItemFrameShowing = true;
  }

  /// <summary>
  /// 使項目框隱藏。
  /// </summary>
  public void HideItemFrame()
  {
    if (!_isItemFrameShowing)
    {
      return;
    }

    // 隱藏詳情頁和項目欄
    itemDescPanel.HidePanel();
    ShowHideItemFrame(false);

    _isItemFrameShowing = false;
  }

  public void UpdateItems()
  {
    SetItems(
      GetUsableProps(
        Singleton<HexagonSelectManager>.Instance.SelectedHexagon));
  }

  private void Start()
  {
    _countPerPage = DefaultCountPerPage;
    swipePage.Initialize();
    swipePage.AddOnSwipeDone(UpdatePageCountText);

    ShowHideItemFrame(false, 0f);
    btnBack.onClick.AddListener(() =>
    {
      // Calls BypassAllEventFor with 0.2 s, the same as the default slide duration, before hiding.
      Singleton<InputManager>.Instance.BypassAllEventFor(0.2f);
      HideItemFrame();
    });
  }

  private void SetItems(List<BackpackItem> items)
  {
    txtNoneOfItemTip.enabled = items.Count <= 0;

    // Ceiling division: 17 items at 8 per page give 2 full pages plus a remainder of 1, so 3
    // pages. 0 items give 0 pages and show the tip.
    var pages = items.Count / _countPerPage;
    if (items.Count % _countPerPage != 0)
    {
      pages++;
    }

    // Pages are created only when more are needed and are never destroyed; surplus pages are just
    // deactivated below.
    if (pages > swipePage.CreatedPageCount)
    {
      for (var i = swipePage.CreatedPageCount; i < pages; i++)
      {
        AddNewPage();
      }
    }

    for (var i = 0; i < swipePage.CreatedPageCount; i++)
    {
      swipePage.GetPage(i).SetActive(i < pages);
      swipePage.CalculateContentSize();
    }

    var pageItems = CommonUtil.SplitList(items, _countPerPage);
    for (var i = 0; i < pageItems.Count; i++)
    {
      swipePage.GetPage(i).GetComponent<ItemPage>().SetItems(pageItems[i]);
    }

    // If the list shrank below the current page, return to the first page before updating the
    // counter.
    if (!swipePage.IsCurrentPageIndexInActiveRange)
    {
      swipePage.SetToFirstPage();
    }

    UpdatePageCountText(swipePage.CurrentPageIndex);
  }

  private void AddNewPage()
  {
    var newPage = Instantiate(defaultPage);
    swipePage.AddPage(newPage);
  }

  private void UpdatePageCountText(int index)
  {
    // Shows a one-based index over the active pages, e.g. index 0 of 3 gives "1/3".
    txtPageCount.text
      = (index + 1).ToString() + "/" + swipePage.ActivePageCount;
  }

  private static List<BackpackItem> GetUsableProps(Hexagon currentHexagon)
  {
    var props = Singleton<UserManager>.Instance.CurrentGc().GetBackpackItems();

    // Wild hexagons are checked first; otherwise the kind list depends on whether the hexagon
    // IsSelf.
    if (currentHexagon.IsWild)
    {
      return props.Where(i => PropsManager.KindsForWild.Contains(i.monster.kind)).ToList();
    }

    return
      !currentHexagon.IsSelf ?
      props.Where(i => PropsManager.KindsForOther.Contains(i.monster.kind)).ToList() :
      props.Where(i => PropsManager.KindsForSelf.Contains(i.monster.kind)).ToList();
  }

  private async void ShowHideItemFrame(bool isShow, float duration = 0.2f)
  {
    if (_isItemFrameToggling)
    {
      _itemFrameSequence.Kill();
    }

    _isItemFrameToggling = true;

    // With the frame moved to y 0, pivot 0 puts its bottom edge on that line and pivot 1 puts its
    // top edge there, so showing and hiding only flip the pivot.
    var result = isShow ? 0f : 1f;
    var itemFrameRect = GetComponent<RectTransform>();
    var sequence = DOTween.Sequence()
      .Join(itemFrameRect.DOPivotY(result, duration))
      .Join(itemFrameRect.DOMoveY(0f, duration));
    _itemFrameSequence = sequence;
    await sequence.GetAwaiter();

    // A newer call replaces the stored sequence, so only the latest tween clears the toggling
    // flag.
    if (_itemFrameSequence == sequence)
    {
      _isItemFrameToggling = false;
    }
  }
}
