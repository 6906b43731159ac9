/*
 * Checkout modal for buying a shop item. It builds on ModalShopItem: the starting amount depends
 * on whether the user can afford one. Quantity changes are limited by unique-purchase rules and
 * the user's money. BuyItems rechecks, posts the purchase and hands the server's new bag count to
 * the shared completion step. Any failure goes to ProcessFailed.
 */
using Valderix;
using AnalyticsEvents = Valderix.AnalyticsEvents;
using I2.Loc;
using UnityEngine;

public class ModalCheckout : ModalShopItem
{
    /// <summary>
    /// set checkoutPanel item
    /// </summary>
    public override void SetItem(Monster item)
    {
        base.SetItem(item);

        // The amount starts at 1, or at 0 when one unit costs more than the user's money. For
        // example, money 50 and price 80 gives 0.
        SetAmount(item.money > UserManager.Instance.CurrentGc().money ? 0 : 1);

        return;
    }

    /// <summary>
    /// Check user and purchase item
    /// </summary>

    public async void BuyItems()
    {
        // The amount and money checks run before any request, so rejected purchases send nothing
        // to the server.
        if (_itemAmount == 0)
        {
            ModalFactory.Instance.ShowMessage(
                ScriptLocalization.Get("Shop/NoSelectiveAmount"),
                TMPro.TextAlignmentOptions.Center);
            return;
        }

        if (_totalPrice > UserManager.Instance.CurrentGc().money)
        {
            ModalFactory.Instance.ShowMessage(
                ScriptLocalization.Get("Shop/NoEnoughMoney"),
                TMPro.TextAlignmentOptions.Center);
            return;
        }

        try
        {
            AnalyticsManager.Instance.Log(AnalyticsEvents.ShopEvents.ClickPurchase());

            ModalFactory.Instance.ShowLoadingModal(
                ModalFactory.HasBackground.No,
                "",
                ModalFactory.HasProgress.No);

            var request = APIBackpack.BuyItems(_item.id, _itemAmount);
            var response = await Singleton<RequestManager>.Instance.DoQueryAsync(request, BestHTTP.HTTPMethods.Post);
            var jsonData = response.GetJsonData();

            // The server returns the item's new count in the bag after the purchase.
            var count = System.Convert.ToInt32(jsonData["count_in_bag"]);

            // The total is passed negated; for example, 120 becomes -120. ModalSell passes its
            // total unsigned.
            await AfterItemUpdated("Shop/BuyingComplete", count, _totalPrice * -1);

            // The first-purchase flag is cleared only after a successful purchase, because
            // failures jump to the catch.
            CheckFirstPurchase();
        }
        catch (System.Exception ex)
        {
            ProcessFailed(ex, "Shop/BuyingFailed");
        }
    }

    /// <summary>
    /// Compare user coin and item money
    /// </summary>
    /// <returns> bool </returns>
    public override bool CheckAmount(ref int number)
    {
        AnalyticsManager.Instance.Log(AnalyticsEvents.ShopEvents.ClickPuchaseItemQuantity());

        if (!base.CheckAmount(ref number))
        {
            return false;
        }

        // Unique items are clamped to 1 through the ref parameter, and false is returned after the
        // message.
        if (_item.isUniquePurchased && number > 1)
        {
            number = 1;
            ModalFactory.Instance.ShowMessage(ScriptLocalization.Get("Shop/UniquePurchase"), TMPro.TextAlignmentOptions.Center);
            return false;
        }

        // For example, price 30, money 100 and number 4 gives 120 > 100, so the change is
        // rejected.
        if (number * _item.money > UserManager.Instance.CurrentGc().money)
        {
            ModalFactory.Instance.ShowMessage(
                ScriptLocalization.Get("Shop/NoEnoughMoney"),
                TMPro.TextAlignmentOptions.Center);
            return false;
        }

        return true;
    }

    private static void CheckFirstPurchase()
    {
        if (PreferenceManager.IsFirstPurchase)
        {
            PreferenceManager.IsFirstPurchase = false;
        }
    }
}
