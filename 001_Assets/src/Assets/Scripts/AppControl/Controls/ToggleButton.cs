/*
 * A Toggle that shows targetGraphic while off and graphic while on, synced at Start and on every
 * value change.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleButton : Toggle
{
    private void Start()
    {
        base.Start();
        onValueChanged.AddListener(UpdateToggleGraphic);
        UpdateToggleGraphic(isOn);
    }

    private void UpdateToggleGraphic(bool toggleValue)
    {
        targetGraphic.gameObject.SetActive(!toggleValue);
        graphic.gameObject.SetActive(toggleValue);
    }

}
