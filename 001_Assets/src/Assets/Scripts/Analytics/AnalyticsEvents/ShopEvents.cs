/*
 * Builds Shop analytics events, all action Click; two of them carry the caller's number as value.
 */
using Valderix.Analytics;

namespace Valderix.AnalyticsEvents
{
  public static class ShopEvents
  {
    private const string Category = "Shop";

    /// <summary>
    /// The label stays BagItem and the number goes into value: ClickBagItem(12) gives label
    /// BagItem, value 12.
    /// </summary>
    public static IAnalyticsLog ClickBagItem(long value) => Event("Click", "BagItem", value);
    public static IAnalyticsLog ClickBagTab() => Event("Click", "BagTab");
    /// <summary>
    /// Quantity clicks record no amount, only that the control was pressed.
    /// </summary>
    public static IAnalyticsLog ClickPuchaseItemQuantity() => Event("Click", "PuchaseItemQuantity");
    public static IAnalyticsLog ClickPurchase() => Event("Click", "Purchase");
    public static IAnalyticsLog ClickSell() => Event("Click", "Sell");
    public static IAnalyticsLog ClickSellItemQuantity() => Event("Click", "SellItemQuantity");
    /// <summary>
    /// Same shape as ClickBagItem, with label ShopItem.
    /// </summary>
    public static IAnalyticsLog ClickShopItem(long value) => Event("Click", "ShopItem", value);
    public static IAnalyticsLog ClickStoreItemCategory() => Event("Click", "StoreItemCategory");
    public static IAnalyticsLog ClickStoreTab() => Event("Click", "StoreTab");

    private static IAnalyticsLog Event(string action, string label, long value = AnalyticsEvent.NoValue) =>
      new AnalyticsEvent(category: Category, action: action, label: label, value: value);
  }
}
