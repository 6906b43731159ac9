/*
 * Shows one shop item's name, price and image. Clicking it opens the shop's checkout modal with
 * the item's full props info.
 */
using Valderix;
using AnalyticsEvents = Valderix.AnalyticsEvents;
using UnityEngine;
using UnityEngine.UI;

public class ShopItemFrame : MonoBehaviour, IItemFrame
{
    public Button btnItem;
    public PropImage imgItem;
    public Text txtName;
    public Text txtPrice;

    public ModalCheckout checkoutPanel;
    private Monster _item;


    /// <summary>
    /// Set item
    /// </summary>
    public void SetItem(object item)
    {
        _item = (Monster)item;

        gameObject.SetActive(true);

        txtName.gameObject.SetActive(true);
        txtName.text = _item.name;

        txtPrice.gameObject.SetActive(true);
        txtPrice.text = _item.money.ToString();

        imgItem.gameObject.SetActive(true);
        imgItem.SetPropImageData(PropsManager.Instance.GetPropImageData(_item.id));

        // The checkout modal is found through the "Shop" resource each time an item is set.
        var shopObject = ResourcesManager.Instance.GetResources("Shop") as GameObject;
        checkoutPanel = shopObject.GetComponent<SceneObject>()
            .sceneObject.GetComponent<ShopScreen>().checkoutPanel;
    }

    private void Start()
    {
        btnItem.onClick.AddListener(() =>
        {
            AnalyticsManager.Instance.Log(AnalyticsEvents.ShopEvents.ClickShopItem(_item.id));

            var item = PropsManager.Instance.GetPropsInfo(_item.id);
            // If the item has no props info, the loading modal is still hidden and checkout does
            // not open.
            if (item == null)
            {
                ModalFactory.Instance.HideLoadingModal();
                return;
            }

            // The description is initialized before SetItem fills the modal for the new item.
            checkoutPanel.txtDescription.Initialize();
            checkoutPanel.SetItem(item);
            checkoutPanel.AnimationShowing();

            ModalFactory.Instance.HideLoadingModal();
        });
    }
}
