/*
 * A Toggle that, besides swapping between two images, recolors a label and its shadow to match its
 * on/off state. Start subscribes UpdateToggleGraphic to onValueChanged and calls it once with the
 * current isOn, so the initial look matches before any click. UpdateToggleGraphic swaps the
 * images, and recolors the label and its shadow when targetText is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextToggleButton : Toggle
{
    public Text targetText;                             // assigned in inspector

    public Shadow textShadow;
    public Color normalTextColor;
    public Color pressedTextColor;
    public Color normalTextShadowColor;
    public Color pressedTextShadowColor;

    public bool normalShadowEnabled;
    public bool pressedShadowEnabled;

    private void Start()
    {
        onValueChanged.AddListener(UpdateToggleGraphic);
        UpdateToggleGraphic(isOn);
    }

    /// <summary>
    /// for external use
    /// </summary>
    /// <param name="toggleValue"></param>
    protected virtual void UpdateToggleGraphic(bool toggleValue)
    {
        ChangeImage(toggleValue);
        ChangeText(toggleValue);
    }

    private void ChangeImage(bool toggleValue)
    {
        // targetGraphic is shown while off and graphic while on, so one of the two is active at a
        // time.
        targetGraphic.gameObject.SetActive(!toggleValue);
        graphic.gameObject.SetActive(toggleValue);
    }

    private void ChangeText(bool toggleValue)
    {
        if (targetText == null) {
            return;
        }

        targetText.color = toggleValue ? pressedTextColor : normalTextColor;

        UpdateTextShadow(toggleValue);
    }

    private void UpdateTextShadow(bool toggleValue)
    {
        if (textShadow == null) {
            return;
        }

        // The shadow is on only when the flag for the current state is set; e.g. toggleValue true
        // with pressedShadowEnabled false turns it off even if normalShadowEnabled is true.
        textShadow.enabled = (normalShadowEnabled && !toggleValue) || (pressedShadowEnabled && toggleValue);
        textShadow.effectColor = toggleValue ? pressedTextShadowColor : normalTextShadowColor;
    }
}
