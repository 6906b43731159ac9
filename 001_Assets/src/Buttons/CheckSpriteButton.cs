using UnityEngine;
using UnityEngine.UI;

public class CheckSpriteButton : CheckButton
{
    public Sprite checkedSprite;
    public Sprite checkedHighlightedSprite;

    private SpriteState _origSpriteState;

    protected override void OnInitialize()
    {
        _origSpriteState = spriteState;
    }

    protected override void OnCheck()
    {
        SetButtonSprite(checkedSprite, checkedHighlightedSprite);
    }

    protected override void OnUncheck()
    {
        SetButtonSprite(image.sprite, _origSpriteState.highlightedSprite);
    }

    private void SetButtonSprite(Sprite sprite, Sprite highlightedSprite = null)
    {
        if (sprite != null)
        {
            image.sprite = sprite;
        }

        if (highlightedSprite == null)
        {
            return;
        }

        var state = new SpriteState
        {
            pressedSprite = highlightedSprite,
            highlightedSprite = highlightedSprite,
        };

        spriteState = state;
    }
}
