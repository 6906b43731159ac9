/*
 * Shows one forge material: its prop image, an owned/needed count colored by whether the user has
 * enough, and a selection highlight.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ForgeMaterial : MonoBehaviour
{

    private const string SufficientMaterialColor = "#2b160a"; //數量足夠時 顏色
    private const string UnSufficientColor = "#920000";       //數量不足時

    [SerializeField]
    private Image imgSelect;        // 是否出現選取底色
    [SerializeField]
    private PropImage propImage;        // 材料圖示
    [SerializeField]
    private Text textCount;        // 數量顯示 2/3

    public void InitMaterial(int materialId, int needNumber)
    {
        propImage.SetPropImageData(Singleton<PropsManager>.Instance.GetPropImageData(materialId));
        // The owned count comes from the bag returned by CurrentGc().
        int ownCounts = Singleton<UserManager>.Instance.CurrentGc().GetItemCountInBag(materialId);    // 使用者所擁有的
        textCount.text = string.Format("{0}/{1}", ownCounts, needNumber);

        // 數量足夠時 顯示深褐色 不足顯示紅色
        Color color;
        // e.g. owning 2 of 3 shows "2/3" in the red color, and owning 3 or more uses the dark
        // brown color.
        ColorUtility.TryParseHtmlString(ownCounts >= needNumber ? SufficientMaterialColor : UnSufficientColor, out color);
        textCount.color = color;
    }

    public void SetMaterialChooseState(bool isSelected)
    {
        // Turns only the Image component on or off, not its game object.
        imgSelect.enabled = isSelected;
    }
}
