using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A page of the update-user-info form: its rows go under dataParent while its quota lasts.
/// </summary>
public class UserInfoPage : MonoBehaviour
{
    public Button backBtn;
    public GameObject dataParent;
    public int pageTotalQuota = 4;
}
