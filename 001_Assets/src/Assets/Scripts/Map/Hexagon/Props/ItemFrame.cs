/*
 * Shows one backpack slot. SetItem stores a BackpackItem and shows or hides the number and image
 * by its count. ShowItemDesc hands the item to the description panel, and UpdateItemCount lets
 * that panel decrement the count after a use. While the HexagonMap screen is current, Update
 * rewrites the number from backpack data every frame.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine;

public class ItemFrame : MonoBehaviour
{
  public Text txtNumber;
  public PropImage itemImage;
  public ItemDescPanel itemDescPanel;

  private BackpackItem _backpackItem;

  private void Update()
  {
    UpdateItemNumber();
  }

  public void UpdateItemCount(int updateCount = -1)
  {
    // Changes the stored item's count in place, e.g. 1 minus 1 gives 0 and hides the slot.
    SetQuantity(_backpackItem.countInBag + updateCount);
    if (_backpackItem.countInBag < 1)
    {
      HideItem();
    }
  }

  public void SetItem(BackpackItem backpackItem)
  {
    if (backpackItem == null)
    {
      return;
    }

    _backpackItem = backpackItem;
    if (_backpackItem.countInBag < 1)
    {
      HideItem();
    }
    else
    {
      ShowItem();
    }

    txtNumber.text = backpackItem.countInBag.ToString();
    itemImage.SetPropImageData(Singleton<PropsManager>.Instance.GetPropImageData(backpackItem.monsterId));
    var prefab
      = Singleton<ResourcesManager>
        .Instance
        .GetResources("PanelBackpack") as GameObject;
    // Replaces the inspector reference with the panel held by the PanelBackpack resource's
    // BackpackPanel.
    itemDescPanel = prefab.GetComponent<BackpackPanel>().itemDescPanel;
  }

  public void ShowItemDesc()
  {
    if (_backpackItem == null || _backpackItem.countInBag == 0)
    {
      return;
    }

    // Points the panel at this slot so that its later count updates and refreshes land here.
    itemDescPanel.itemFrame = this;
    var prop = Singleton<PropsManager>.Instance.FindPropsById(_backpackItem.monsterId);
    itemDescPanel.SetItemInfo(prop);
    itemDescPanel.ShowPanel();
  }

  public void HideItem()
  {
    txtNumber.gameObject.SetActive(false);
    itemImage.gameObject.SetActive(false);
  }

  private void SetQuantity(int number)
  {
    _backpackItem.countInBag = number;
    txtNumber.text = _backpackItem.countInBag.ToString();
  }

  private void ShowItem()
  {
    txtNumber.gameObject.SetActive(true);
    itemImage.gameObject.SetActive(true);
  }

  private void UpdateItemNumber()
  {
    if (ScenesController.CurrentScreenName != "HexagonMap")
    {
      return;
    }

    if (Singleton<UserManager>.Instance.CurrentGc() != null && _backpackItem != null)
      txtNumber.text = Singleton<UserManager>.Instance
        .CurrentGc().GetItemCountInBag(_backpackItem.monsterId).ToString();
  }
}
