/*
 * Restores a partner selection frame to its default look so it can be reused: zero stretch
 * offsets, unit scale, full alpha on every child Image and Text including inactive ones, an empty
 * name, and the default shown or hidden state of each part.
 */
using UnityEngine;
using UnityEngine.UI;

public class PartnerFrame : MonoBehaviour
{
    public int PartnerIndex;
    public GameObject GlowFrame;
    public GameObject SelectedTip;
    public GameObject Actor;
    public GameObject finalSelectedObject;
    public Button PartnerBtn;
    public Button PartnerDarkBtn;
    public Text PartnerName;

    public void Reset()
    {
        var rt = GetComponent<RectTransform>();

        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
        rt.localScale = Vector3.one;

        foreach (var image in GetComponentsInChildren<Image>(true))
        {
            var imgColor = image.color;
            imgColor.a = 1f;
            image.color = imgColor;
        }

        foreach (var text in GetComponentsInChildren<Text>(true))
        {
            var colorText = text.color;
            colorText.a = 1f;
            text.color = colorText;
        }

        PartnerName.text = string.Empty;

        // Removing listeners keeps a reused frame from stacking click handlers from an earlier
        // setup.
        PartnerBtn.onClick.RemoveAllListeners();
        PartnerDarkBtn.onClick.RemoveAllListeners();

        Actor.SetActive(true);
        Actor.GetComponent<RectTransform>().localScale = Vector3.one;

        GlowFrame.SetActive(true);
        SelectedTip.SetActive(false);
        finalSelectedObject.SetActive(false);
        PartnerBtn.gameObject.SetActive(true);
        PartnerDarkBtn.gameObject.SetActive(false);
    }
}
