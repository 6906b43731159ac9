/*
 * A Button that, after the normal state transition, tints Images on the button and its active
 * children with the ColorBlock colour of the new state. The button's own target image is left out.
 * The tint is set at once, without fading or the colour multiplier, and an unlisted state tints
 * black.
 */
using UnityEngine;
using UnityEngine.UI;

public class AreaButton : Button
{
    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        base.DoStateTransition(state, instant);

        switch (state)
        {
            case SelectionState.Normal:
                ChangeChildImagesColor(colors.normalColor);
                break;
            case SelectionState.Highlighted:
                ChangeChildImagesColor(colors.highlightedColor);
                break;
            case SelectionState.Pressed:
                ChangeChildImagesColor(colors.pressedColor);
                break;
            case SelectionState.Selected:
                ChangeChildImagesColor(colors.selectedColor);
                break;
            case SelectionState.Disabled:
                ChangeChildImagesColor(colors.disabledColor);
                break;
            default:
                ChangeChildImagesColor(Color.black);
                break;
        }
    }

    private void ChangeChildImagesColor(Color c)
    {
        foreach (var image in transform.GetComponentsInChildren<Image>())
        {
            // The button's own image is left to the base transition.
            if(image == this.image) continue;
            image.color = c;
        }
    }
}
