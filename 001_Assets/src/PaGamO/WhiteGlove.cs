/*
 * Swaps one image between two glove sprites: true selects spriteGloveLeft, false selects
 * spriteGloveRight.
 */
using UnityEngine;
using UnityEngine.UI;

public class WhiteGlove : MonoBehaviour {
    public Sprite spriteGloveLeft;
    public Sprite spriteGloveRight;
    public Image imgGlove;

    public void SetGlove(bool isLeft) {
        imgGlove.sprite = isLeft ? spriteGloveLeft : spriteGloveRight;
    }
}
