/*
 * Hides the backpack item frame and the description panel together in one call.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BackpackPanel : MonoBehaviour
{
  public BackpackFrame backpackFrame;
  public ItemDescPanel itemDescPanel;

  public void Hide()
  {
    backpackFrame.HideItemFrame();
    itemDescPanel.HidePanel();
  }
}
