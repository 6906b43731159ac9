/*
 * Shows one backpack item with its count inside a bag page. Clicking the frame opens the shop's
 * sell modal for that item. The frame passes itself to the modal, which reads the count through
 * GetAmount and writes the server's new count back through SetAmount. While the frame is active,
 * Update keeps the displayed number synced to the bag count from UserManager.
 */
using Valderix;
using AnalyticsEvents = Valderix.AnalyticsEvents;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class BagItemFrame : MonoBehaviour, IItemFrame
{
    public Text txtNumber;
    public PropImage itemImage;
    public ModalSell sellPanel;

    public Button btnItem;
    private BackpackItem _backpackItem;

    /// <summary>
    /// Runs every frame. Any text set by SetAmount is replaced on the next frame whenever a current
    /// Gc exists.
    /// </summary>
    private void Update()
    {
        UpdateItemNumber();
    }

    /// <summary>
    /// Set item
    /// </summary>
    public void SetItem(object item)
    {
        _backpackItem = (BackpackItem)item;

        gameObject.SetActive(true);

        txtNumber.gameObject.SetActive(true);
        txtNumber.text = _backpackItem.countInBag.ToString();

        itemImage.gameObject.SetActive(true);
        itemImage.SetPropImageData(PropsManager.Instance.GetPropImageData(_backpackItem.monsterId));

        // The sell modal is found through the "Shop" resource each time an item is set, not
        // assigned in the inspector.
        var shopObject = ResourcesManager.Instance.GetResources("Shop") as GameObject;
        sellPanel = shopObject.GetComponent<SceneObject>()
            .sceneObject.GetComponent<ShopScreen>().sellPanel;
    }

    private void Start()
    {
        btnItem.onClick.AddListener(() =>
        {
            AnalyticsManager.Instance.Log(AnalyticsEvents.ShopEvents.ClickBagItem(_backpackItem.monsterId));

            var item = PropsManager.Instance.GetPropsInfo(_backpackItem.monsterId);
            // If the item has no props info, the loading modal is still hidden and nothing opens.
            if (item == null)
            {
                ModalFactory.Instance.HideLoadingModal();
                return;
            }

            // Gives the modal this frame so selling can check the quantity against it and update
            // its count.
            sellPanel.bagItemFrame = this;
            sellPanel.txtDescription.Initialize();
            sellPanel.SetItem(item);
            sellPanel.AnimationShowing();

            ModalFactory.Instance.HideLoadingModal();
        });
    }

    // 提供拖移至出售欄位，比較多出售數量
    public int GetAmount()
    {
        return _backpackItem.countInBag;
    }

    /// <summary>
    /// 設定商品數量
    /// </summary>
    public void SetAmount(int number)
    {
        _backpackItem.countInBag = number;
        txtNumber.text = _backpackItem.countInBag.ToString();
    }

    private void UpdateItemNumber()
    {
        if (UserManager.Instance.CurrentGc() != null)
        {
            txtNumber.text = UserManager.Instance.CurrentGc().GetItemCountInBag(_backpackItem.monsterId) + "";
        }
    }
}
