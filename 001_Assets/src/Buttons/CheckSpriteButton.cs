/*
 * A CheckButton that swaps its image and highlight sprites when checked and puts the originals
 * back when unchecked.
 */
using UnityEngine;
using UnityEngine.UI;

public class CheckSpriteButton : CheckButton
{
    public Sprite checkedSprite;
    public Sprite checkedHighlightedSprite;

    private SpriteState _origSpriteState;
    private Sprite _origSprite;

    protected override void OnInitialize()
    {
        // The originals are captured here. CheckButton runs this before the first OnCheck, so they
        // are the pre-check sprites.
        _origSpriteState = spriteState;
        _origSprite = image.sprite;
    }

    protected override void OnCheck()
    {
        SetButtonSprite(checkedSprite, checkedHighlightedSprite);
    }

    protected override void OnUncheck()
    {
        SetButtonSprite(_origSprite, _origSpriteState.highlightedSprite);
    }

    private void SetButtonSprite(Sprite sprite, Sprite highlightedSprite = null)
    {
        if (sprite != null)
        {
            image.sprite = sprite;
        }

        // A null highlight sprite leaves the current SpriteState. Otherwise a new state replaces
        // it, with one sprite for both pressed and highlighted and none for selected or disabled.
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
