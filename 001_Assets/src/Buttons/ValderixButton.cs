/*
 * Switches a Button between enabled and disabled looks by swapping the background sprite, when one
 * is assigned, and the colour of the first child Text. MakeDisable turns the Button component off
 * only when isReallyDisable is true. MakeEnable always turns it back on.
 */
using UnityEngine;
using UnityEngine.UI;

public class ValderixButton : MonoBehaviour
{
    public Button button;
    public Sprite enableBackground;

    public Sprite disableBackground;

    public Color enableTextColor;

    public Color disableTextColor;

    public void MakeDisable(bool isReallyDisable = false)
    {
        if (disableBackground != null)
        {
            button.image.sprite = disableBackground;
        }
        button.GetComponentInChildren<Text>().color = disableTextColor;
        if (isReallyDisable)
        {
            button.enabled = false;
        }
    }

    public void MakeEnable()
    {
        if (enableBackground != null)
        {
            button.image.sprite = enableBackground;
        }
        button.GetComponentInChildren<Text>().color = enableTextColor;
        button.enabled = true;
    }

}
