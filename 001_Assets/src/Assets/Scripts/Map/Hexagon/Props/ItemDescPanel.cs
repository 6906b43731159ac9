/*
 * Shows a chosen prop's details with a use amount, then uses or gifts it. ItemFrame.ShowItemDesc
 * sets itemFrame, calls SetItemInfo and then ShowPanel, so _monster is set before ShowPanel reads
 * it. Confirm records the selected hexagon and routes by kind or name to a tip, a confirm dialog,
 * target selection or UseItem. UseItem calls PropsManager.DoUse, plays the returned dialogues,
 * applies hp or quota changes locally, runs the use animations and refreshes the item frame. Buff
 * results arrive through a PropsManager listener that is registered in Start and removed in
 * OnDestroy.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using BestHTTP;
using UniRx;
using TMPro;
using UnityEngine.Events;
using UniRx.Async;


/// <summary>
/// 管理道具描述呈現。
/// </summary>
public class ItemDescPanel : MonoBehaviour
{
  /// <summary>
  /// Largest amount GiftToFriend accepts in one gift.
  /// </summary>
  private const int GiftItemLimit = 5;

  public Vector3 openedScale = Vector3.one;
  public Vector3 expandScale = new Vector3(1.1f, 1.1f, 1.1f);
  /// <summary>
  /// Zero Y and Z scale keep the panel collapsed until AnimationShowing grows it.
  /// </summary>
  public Vector3 closedScale = new Vector3(0.8f, 0, 0);

  /// <summary>
  /// 道具背包卡片。
  /// </summary>
  public BackpackFrame backpackFrame;

  /// <summary>
  /// 道具描述。
  /// </summary>
  public ScrollableText txtDescription;

  /// <summary>
  /// 道具特色。
  /// </summary>
  public ScrollableText txtFeature;

  /// <summary>
  /// 道具名稱文字。
  /// </summary>
  public Text txtItemName;

  /// <summary>
  /// 道具金額文字。
  /// </summary>
  public Text txtSellPrice;

  /// <summary>
  /// 道具數量文字。
  /// </summary>
  public Text txtItemCount;

  /// <summary>
  /// 道具總量文字。
  /// </summary>
  public Text txtTotalAmount;

  /// <summary>
  /// 道具贈送金額文字。
  /// </summary>
  public Text txtGiftPrice;

  /// <summary>
  /// 道具卡片。
  /// </summary>
  public ItemFrame itemFrame;

  /// <summary>
  /// 道具增加按鈕。
  /// </summary>
  public Button btnIncrease;

  /// <summary>
  /// 道具減少按鈕。
  /// </summary>
  public Button btnDecrease;

  /// <summary>
  /// 道具使用按鈕。
  /// </summary>
  public CommonButton btnUse;

  /// <summary>
  /// 道具贈送按鈕。
  /// </summary>
  public CommonButton btnGift;

  /// <summary>
  /// 道具貼圖框。
  /// </summary>
  public PropImage itemImage;

  // 目前道具描述頁是否正在顯示
  private bool _isDescPanelShowing;
  /// <summary>
  /// Prop set by SetItemInfo; every use, gift and button-state path reads it.
  /// </summary>
  private Monster _monster;

  // 卡牌放置地的位置座標值
  private HexCoord _placeCoord;

  /// <summary>
  /// Never assigned, so UseItem always passes a null target coordinate to DoUse.
  /// </summary>
  private readonly HexCoord _targetCoord = null;

  // 道具使用數量
  private int _totalAmount = 1;

  /// <summary>
  /// Bag count read in SetItemInfo; it is the upper bound for IncreaseAmount.
  /// </summary>
  private int _countInBag;
  /// <summary>
  /// Amount times the prop's per-item gift price, recomputed by SetAmount.
  /// </summary>
  private int _giftPrice;

  private void Start()
  {
    transform.localScale = closedScale;

    if (btnIncrease != null)
    {
      btnIncrease.onClick.AddListener(IncreaseAmount);
    }

    if (btnDecrease != null)
    {
      btnDecrease.onClick.AddListener(DecreaseAmount);
    }

    if (btnGift != null)
    {
      btnGift.AddClick(GiftToFriend, false);
    }

    if (btnUse != null)
    {
      btnUse.AddClick(Confirm, false);
    }

    RegisterPropsManagerEvents();
  }

  private void OnDestroy()
  {
    RemovePropsManagerEvents();
  }

  public void SetItemInfo(Monster prop)
  {
    _monster = prop;
    itemImage.SetPropImageData(Singleton<PropsManager>.Instance.GetPropImageData(prop.id));
    txtItemName.text = prop.GetTranslatedName();
    txtFeature.SetContentText(prop.GetTranslatedFeature());
    txtDescription.SetContentText(prop.GetTranslatedDescription());
    txtSellPrice.text = prop.sell_price + " P";
    _countInBag = Singleton<UserManager>.Instance.CurrentGc().GetItemCountInBag(prop.id);
    txtItemCount.text = "x" + _countInBag;
    // Every newly shown item starts at amount 1, which also refreshes the use button state and the
    // gift price.
    SetAmount(1);
  }

  public void Confirm()
  {
    if (IsInvalidQuantity())
    {
      return;
    }

    // The coordinate captured here is the placement origin for every later branch, including the
    // callbacks after target selection.
    _placeCoord = Singleton<HexagonSelectManager>.Instance.SelectedHexagon.HexCoord;

    // The first matching branch wins. The kind checks run before the name lists, and a
    // range-placeable prop with Local selection reaches SelectTarget only if no earlier check
    // matched.
    if (_monster.kind == "view_prop")
    {
      ShowItemMessage();
    }
    else if (_monster.kind == "attack_prop")
    {
      SelectTarget();
    }
    else if (_monster.kind == "wild_prop")
    {
      CheckUse();
    }
    else if (PropsManager.DoubleCheckParachuteUseIntention.Contains(_monster.name))
    {
      CheckParachuteUseIntention(_monster.name);
    }
    else if (PropsManager.DoubleCheckTreasureUseIntention.Contains(_monster.name))
    {
      CheckTreasureUseIntention(_monster.GetTranslatedName());
    }
    else if (_monster.isRangePlaceable
      && _monster.placeEffect.selectPosType == HexEffect.PlaceWay.Local)
    {
      SelectTarget();
    }
    else
    {
      UseItem();
    }
  }

  /// <summary>
  /// 使用道具。
  /// </summary>
  private async void UseItem()
  {
    try
    {
      var result = await Singleton<PropsManager>
        .Instance
        .DoUse(_monster, _placeCoord, _targetCoord, _totalAmount);
      // Dialogues are awaited before the local effects, so the panel is hidden only after every
      // plot has played.
      await SetPropsDialogue(result);
      SetPropsEffectLocal(result);
      await Singleton<PropsEffectHandler>.Instance
        .LoadUsingAnimation(_monster,
          Singleton<HexagonManager>.Instance.GetHexagon(_placeCoord));
      await Singleton<PropsEffectHandler>.Instance
        .AfterUsingAnimation(_monster,
          Singleton<HexagonManager>.Instance.GetHexagon(_placeCoord));
      UpdateBackpackUi();
    }
    catch
    {
      Singleton<PropsEffectHandler>
        .Instance
        .ForceClose();
      UpdateBackpackUi();
    }
  }

  private void CheckUse()
  {
    var gc = Singleton<UserManager>.Instance.CurrentGc();
    var confirmText = ScriptLocalization.Get(
      _monster.isPortalUseCheck && gc.IsNoviceProtected
      ? "Map/Backpack/CheckUsePortal" : "Map/Backpack/CheckUse");

    Singleton<ModalFactory>.Instance.ShowConfirm(
      Modal.ConfirmType.YesNo, confirmText,
      UseItem, negativeColor: "#FF4D00");
  }

  private void CheckTreasureUseIntention(string monsterName)
  {
    var useTreasureTranslationKey = "Map/Backpack/CheckUseTreasure";
    var confirmText = ScriptLocalization.Get(useTreasureTranslationKey);
    // The localized text carries a {treasure} placeholder, which is replaced with the translated
    // prop name.
    confirmText = confirmText.Replace("{treasure}", monsterName);

    Singleton<ModalFactory>.Instance.ShowConfirm(
      Modal.ConfirmType.YesNo, confirmText,
      UseItem, negativeColor: "#FF4D00");
  }

  private void CheckParachuteUseIntention(string monsterName)
  {
    // The key is built from the raw prop name, e.g. backpack.mon_infos.<name>.confirm_keys.use.
    var confirmText = Singleton<ServerTranslationManager>.Instance.T(
      $"backpack.mon_infos.{monsterName}.confirm_keys.use");

    Singleton<ModalFactory>.Instance.ShowConfirm(
      Modal.ConfirmType.YesNo, confirmText,
      UseItem, negativeColor: "#FF4D00");
  }

  /// <summary>
  /// 更新背包道具數量顯示。
  /// </summary>
  private void UpdateBackpackUi()
  {
    if (itemFrame == null )
    {
      return;
    }

    // Re-reads the item from backpack data; SetItem ignores null, so a missing item leaves the
    // slot unchanged.
    var backpackItem = Singleton<UserManager>
      .Instance
      .CurrentGc()
      .FindBackpackItemByMonsterId(_monster.id);
    itemFrame.SetItem(backpackItem);
  }

  /// <summary>
  /// 選取目標。
  /// </summary>
  private void SelectTarget()
  {
    backpackFrame.HideItemFrame();
    Singleton<HexagonInfoPanel>.Instance.HideHexagonInfoPanel();
    HidePanel();
    Singleton<ModalFactory>.Instance.HideLoadingModal();

    // Local selection lets the player pick a hexagon in range; otherwise the origin hexagon itself
    // becomes the target.
    if (_monster.placeEffect.selectPosType == HexEffect.PlaceWay.Local)
    {
      Singleton<PropsEffectHandler>.Instance.ShowAttackRange(
        _monster, _placeCoord,
        OnPlaceHexagonChosen, OnPlaceHexagonCanceled);
    }
    else
    {
      OnPlaceHexagonChosen(_placeCoord);
    }
  }

  public void ShowPanel()
  {
    // Runs before the guard so the button states refresh even when the panel is already open.
    UpdateTitleSprite();

    if (_isDescPanelShowing)
    {
      return;
    }

    AnimationShowing();
    _isDescPanelShowing = true;
    Singleton<MapMenu>.Instance.HideBtnBack();
  }

  public void HidePanel()
  {
    if (!_isDescPanelShowing)
    {
      return;
    }

    AnimationClosing();
    _isDescPanelShowing = false;
    Singleton<MapMenu>.Instance.ShowBtnBack();
  }

  private async void AnimationShowing()
  {
    // The scale is reset first so a show started mid-close still grows from the collapsed state.
    transform.localScale = closedScale;
    gameObject.SetActive(true);
    await Singleton<EffectUtil>
      .Instance
      .ChangeScale(this.gameObject, closedScale, expandScale);
    // The two steps overshoot to expandScale before settling at openedScale.
    await Singleton<EffectUtil>
      .Instance
      .ChangeScale(this.gameObject, expandScale, openedScale);

    txtDescription.MoveToTop();
    txtFeature.MoveToTop();
    // Bypass is turned on only after the opening tween, and AnimationClosing turns it off again at
    // its end.
    Singleton<InputManager>.Instance.IsBypassAllEvent(true);
  }

  private async void AnimationClosing()
  {
    await Singleton<EffectUtil>
      .Instance
      .ChangeScale(this.gameObject, openedScale, closedScale);
    gameObject.SetActive(false);
    Singleton<InputManager>.Instance.IsBypassAllEvent(false);
  }

  private static void UpdateQuota(float value)
  {
    Singleton<UserManager>.Instance
      .CurrentGc()
      .AddQuota(value);

    Singleton<MapMenu>.Instance.UpdateGcDataValues();
  }

  private static void UpdateHexHp(int maxHp, int newHp)
  {
    // Updates the currently selected hexagon, not the one stored in _placeCoord.
    Singleton<HexagonSelectManager>.Instance
      .SelectedHexagon
      .HexInfo
      .UpdateHp(maxHp, newHp);

    Singleton<HexagonInfoPanel>.Instance
      .hpBar
      .UpdateValueBar(newHp, maxHp);
  }

  /// <summary>
  /// 顯示道具訊息。
  /// </summary>
  private void ShowItemMessage()
  {
    Singleton<ModalFactory>.Instance
      .ShowTip(_monster.GetTranslatedPopupMessage());
    HidePanel();
  }

  private async void OnPlaceHexagonChosen(HexCoord hexCoord)
  {
    // Always uses amount 1 here, whatever the stepper shows, then places the effect from the
    // origin to the chosen hexagon.
    await Singleton<PropsManager>.Instance
      .DoUse(_monster, _placeCoord, hexCoord, 1);
    Singleton<PropsEffectHandler>.Instance
      .PlaceProps(_monster, _placeCoord, hexCoord);
  }

  private static void OnPlaceHexagonCanceled()
  {
    Singleton<ModalFactory>.Instance
      .ShowMessage(
        ScriptLocalization.Get("Props/Tip/ChooseTargetCanceled"),
        TextAlignmentOptions.Center);
  }

  private async UniTask SetPropsDialogue(Dictionary<string, object> useItemResult)
  {
    // Each plot entry needs category and number keys; the plots play one after another, each
    // awaited.
    if (useItemResult.ContainsKey("play_plots"))
    {
      var plotObject = (List<object>) useItemResult["play_plots"];
      foreach (Dictionary<string, object> hook in plotObject)
      {
        await Singleton<PartnerDialoguePanel>.Instance
          .ShowDialoguesAsync(
            hook["category"].ToString(), hook["number"].ToString());
      }
    }
  }

  private void SetPropsEffectLocal(Dictionary<string, object> useItemResult)
  {
    HidePanel();
    // Takes exactly one off the slot's count and hides the slot when the count drops below 1.
    itemFrame.UpdateItemCount(-1);
    var maxValue = 0;
    var newValue = 0;

    // Example: hp 40 and hp_chg 20 in addr1 give newValue 60, with max_hp from addr2 as the bar
    // maximum. A gain_quota result leaves maxValue at 0.
    if (useItemResult.ContainsKey("info_mapping"))
    {
      var dict = useItemResult["info_mapping"] as Dictionary<string, object>;
      var addr1 = dict["addr1"] as Dictionary<string, object>;
      var addr2 = dict["addr2"] as Dictionary<string, object>;
      maxValue = Convert.ToInt32(addr2["max_hp"]);
      newValue
        = Convert.ToInt32(addr1["hp_chg"])
        + Convert.ToInt32(addr1["hp"]);
    }
    else if (useItemResult.ContainsKey("gain_quota"))
    {
      newValue = Convert.ToInt32(useItemResult["gain_quota"]);
    }

    // Zero or negative results, including results with neither key, change no UI.
    if (newValue <= 0)
    {
      return;
    }

    UpdateUiValue(maxValue, newValue);
  }

  private void UpdateUiValue(int maxValue, int newValue)
  {
    // Names not listed here get no local UI update.
    switch (_monster.name)
    {
      case "add_ap1":
      case "add_ap2":
      case "add_ap3":
        UpdateQuota(newValue);
        break;
      case "fertilizer1":
      case "fertilizer2":
      case "fertilizer3":
      case "land_essence":
      case "advanced_essence":
      case "ultimate_essence":
      case "land_level_up":
      case "land_level_up_ex":
        UpdateHexHp(maxValue, newValue);
        break;
    }
  }

  private void RegisterPropsManagerEvents()
  {
    // The null check lets the panel start and be destroyed even when no PropsManager instance
    // exists.
    if (Singleton<PropsManager>.Instance != null)
    {
      Singleton<PropsManager>
        .Instance
        .AddOnPropsHasBuffInfoListener(OnPropsHasBuffInfo);
    }
  }

  private void RemovePropsManagerEvents()
  {
    if (Singleton<PropsManager>.Instance != null)
    {
      Singleton<PropsManager>
        .Instance
        .RemoveOnPropsHasBuffInfoListener(OnPropsHasBuffInfo);
    }
  }

  /// <summary>
  /// 顯示使用道具後的Buff訊息。
  /// </summary>
  /// <param name="info">Buff資訊。</param>
  private static void OnPropsHasBuffInfo(Dictionary<string, object> info)
  {
    try
    {
      // end_time is shown as year/month/day hour:minute after the localized prefix. A missing key
      // or an unparsable value is only logged.
      var endTime = Convert.ToDateTime(info["end_time"])
        .ToString("yyyy/MM/dd HH:mm");
      Singleton<ModalFactory>.Instance.ShowTip(ScriptLocalization.Get("Map/Backpack/Tips/BuffTime") + endTime);
    }
    catch (Exception e)
    {
      Debug.LogError("Failed To Show Props Buff: " + e.Message);
    }
  }

  /// <summary>
  /// 改變大按鈕狀態。
  /// </summary>
  private void UpdateTitleSprite()
  {
    btnUse.SetButtonState(IsInvalidQuantity()
      ? CommonButton.ButtonState.Inactive : CommonButton.ButtonState.Interactable);
    btnGift.SetButtonState(_monster.can_be_gifted
      ? CommonButton.ButtonState.Interactable : CommonButton.ButtonState.Inactive);
  }

  /// <summary>
  /// 增加道具使用量。
  /// </summary>
  private void IncreaseAmount()
  {
    // Capped at the bag count: with 3 in the bag, pressing at amount 3 keeps 3.
    _totalAmount = Math.Min(_countInBag, _totalAmount + 1);
    SetAmount(_totalAmount);
  }

  /// <summary>
  /// 減少道具使用量。
  /// </summary>
  private void DecreaseAmount()
  {
    // Never goes below 1.
    _totalAmount = Math.Max(1, _totalAmount - 1);
    SetAmount(_totalAmount);
  }

  private void SetAmount(int amount)
  {
    _totalAmount = amount;

    if (IsInvalidQuantity())
    {
      btnUse.SetButtonState(CommonButton.ButtonState.Inactive);
    }
    else
    {
      btnUse.SetButtonState(CommonButton.ButtonState.Interactable);
    }

    // Example: amount 3 with a gift price of 50 shows "-150".
    _giftPrice = _totalAmount * _monster.GiftPrice();
    txtTotalAmount.text = _totalAmount.ToString();
    txtGiftPrice.text = "-" + _giftPrice;
  }

  private bool IsInvalidQuantity()
  {
    // Amount 1 is always valid; larger amounts are valid only when PropsManager supports quantity
    // for this prop.
    return _totalAmount > 1 &&
        !Singleton<PropsManager>.Instance.IsSupportUsingQuantity(_monster);
  }

  /// <summary>
  /// 贈送道具。
  /// </summary>
  private void GiftToFriend()
  {
    if (!_monster.can_be_gifted) return;

    if (_totalAmount < 1) return;

    // Example: amount 6 exceeds the limit of 5 and shows a tip instead of opening the gift list.
    if (_totalAmount > GiftItemLimit)
    {
      Singleton<ModalFactory>.Instance

        .ShowTip(ScriptLocalization.Get("Gift/Error/reach_limit"));
      return;
    }

    HidePanel();
    Singleton<PanelGiftList>.Instance.Open(_monster.id, _monster, _totalAmount);
  }
}
