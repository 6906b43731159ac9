/*
 * A Button that scales and fades its Text label. Pressed shrinks the label to 94% with alpha 0.6,
 * while normal, highlighted and selected restore scale 1 and alpha 1. Disabled has no case, so the
 * label keeps its last look.
 */
using UnityEngine.UI;
using UnityEngine;

public class TextButton : Button
{
    [SerializeField]
    private Text text;

    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        base.DoStateTransition(state, instant);

        switch (state)
        {
            case SelectionState.Normal:
            case SelectionState.Highlighted:
            case SelectionState.Selected:
                ChangeText(text, 1f, 1f);
                break;
            case SelectionState.Pressed:
                ChangeText(text, 0.94f, 0.6f);
                break;
        }
    }

    static void ChangeText(Text text, float scale, float alpha)
    {
        var textRect = text.rectTransform;
        var color = text.color;
        textRect.localScale = new Vector2(scale, scale);
        text.color = new Color(color.r, color.g, color.b, alpha);
    }
}
