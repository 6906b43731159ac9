/*
 * Sell modal for a backpack item, opened from a BagItemFrame. It starts at amount 0 and limits the
 * amount to the frame's count. Sell, gift and use buttons are enabled by the item's flags and
 * currentKind. Selling posts to the server, writes the returned bag count to the frame and
 * rebuilds the bag panel. Gifting hands the item and amount to the gift list, up to GiftItemLimit.
 * Using an item opens the forge panel.
 */
using Valderix;
using AnalyticsEvents = Valderix.AnalyticsEvents;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class ModalSell : ModalShopItem
{
    /// <summary>
    /// Most units of one item that can be gifted at once; above this a tip is shown.
    /// </summary>
    private const int GiftItemLimit = 5;

    /// <summary>
    /// Only "Material" enables the Use button and UseItem.
    /// </summary>
    public string currentKind = "All";
    public BagItemFrame bagItemFrame;

    public Text txtItemCount;
    public Text txtGiftPrice;

    public CommonButton btnGift;
    public CommonButton btnSell;
    public CommonButton btnUse;

    private int _priceGift;

    private void Start()
    {
        btnGift.AddClick(GiftToFriend, false);
        btnUse.AddClick(UseItem, false);
        btnSell.AddClick(SellItems, false);
    }

    /// <summary>
    /// set selltPanel item 
    /// </summary>
    public override void SetItem(Monster item)
    {
        base.SetItem(item);
        txtItemCount.text = "x" + UserManager.Instance.CurrentGc().GetItemCountInBag(item.id);
        // The amount starts at 0, so the user has to pick a quantity before selling or gifting.
        SetAmount(0);

        UpdateButtons();
    }

    /// <summary>
    /// Sell items
    /// </summary>
    public async void SellItems()
    {
        try
        {
            // A zero amount or an item with no sell price returns silently, with no message.
            if (_itemAmount == 0)
            {
                return;
            }

            if (_item.sell_price <= 0)
            {
                return;
            }

            AnalyticsManager.Instance.Log(AnalyticsEvents.ShopEvents.ClickSell());

            ModalFactory.Instance.ShowLoadingModal(
                ModalFactory.HasBackground.No,
                "",
                ModalFactory.HasProgress.No);

            var request = APIBackpack.SellItems(_item.id, _itemAmount);
            // The bag panel is looked up before the request so it can be refreshed after the sale.
            var bagPanel = (ResourcesManager.Instance.GetResources("SwipeBagPanel") as GameObject).GetComponent<BagPanel>();
            var response = await Singleton<RequestManager>.Instance.DoQueryAsync(request, BestHTTP.HTTPMethods.Post);
            var jsonData = response.GetJsonData();

            // The new count is nested under "gc_monster" in the sell response.
            var monsterData = (System.Collections.Generic.Dictionary<string, object>)jsonData["gc_monster"];
            var count = System.Convert.ToInt32(monsterData["count_in_bag"]);

            // Updating the frame keeps GetAmount, and so CheckAmount, in line with the server's
            // count.
            bagItemFrame.SetAmount(count);

            await AfterItemUpdated("Shop/SellingComplete", count, _totalPrice);

            bagPanel.UpdateItems();
        }
        catch (System.Exception ex)
        {
            ProcessFailed(ex, "Shop/SellingFailed");
        }
    }

    /// <summary>
    /// Compare user item count and _itemAmount
    /// </summary>
    public override bool CheckAmount(ref int number)
    {
        AnalyticsManager.Instance.Log(AnalyticsEvents.ShopEvents.ClickSellItemQuantity());
        if (!base.CheckAmount(ref number))
        {
            return false;
        }

        // The amount cannot exceed the count shown by the opening bag frame.
        if (number > bagItemFrame.GetAmount())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Set item amount, gift price and sell price to UI
    /// </summary>
    /// <param name="number"> item amount </param>
    public override void SetValues(int number)
    {
        _itemAmount = number;
        _priceGift = number * _item.GiftPrice();
        // Totals at or below zero show as 0. For example, 3 × 40 gives 120, and 3 × -5 gives 0.
        _totalPrice = number * _item.sell_price <= 0 ? 0 : number * _item.sell_price;
        txtAmount.text = number.ToString();

        txtTotal.text = "+" + _totalPrice;
        txtGiftPrice.text = "-" + _priceGift;
    }

    private void UpdateButtons()
    {
        var buttonState = currentKind == "Material"
            ? CommonButton.ButtonState.Interactable
            : CommonButton.ButtonState.Inactive;
        btnUse.SetButtonState(buttonState);

        buttonState = _item.can_be_gifted
            ? CommonButton.ButtonState.Interactable
            : CommonButton.ButtonState.Inactive;
        btnGift.SetButtonState(buttonState);

        buttonState = _item.sell_price > 0
            ? CommonButton.ButtonState.Interactable
            : CommonButton.ButtonState.Inactive;
        btnSell.SetButtonState(buttonState);
    }

    private void GiftToFriend()
    {
        if (!_item.can_be_gifted)
        {
            return;
        }

        if (_itemAmount < 1)
        {
            return;
        }

        // For example, amount 6 with limit 5 shows the limit tip and does not open the gift list.
        if (_itemAmount > GiftItemLimit)
        {
            ModalFactory.Instance.ShowTip(ScriptLocalization.Get("Gift/Error/reach_limit"), null, null,
                TMPro.TextAlignmentOptions.TopLeft);
            return;
        }

        // The modal hides and the map's back button is hidden before the gift list opens.
        Hide();
        MapMenu.Instance.HideBtnBack();
        PanelGiftList.Instance.Open(_item.id, _item, _itemAmount);
    }

    private async void UseItem()
    {
        if (currentKind != "Material")
        {
            return;
        }

        // The current back command runs before the forge panel is opened.
        MapMenu.Instance.BackCommandCurrentInvoke();
        await MapMenu.Instance.OpenForgePanel();
    }
}
