using UnityEngine;

/// <summary>
/// The flag on a land: the player's own flag or another player's.
/// </summary>
public class BannerFlag : MonoBehaviour {
  public GameObject myFlag;
  public GameObject otherFlag;

  public void SetToMe () {
    myFlag.SetActive (true);
    otherFlag.SetActive (false);
  }

  public void SetToOther () {
    myFlag.SetActive (false);
    otherFlag.SetActive (true);
  }
}
