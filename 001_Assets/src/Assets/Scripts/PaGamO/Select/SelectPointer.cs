/*
 * Shows a character hexagon sprite on one select pointer for a given character id, sets the
 * pointer's local z height, and hides the pointer. Each method does nothing when the object it
 * targets is unassigned.
 */
using UnityEngine;

public class SelectPointer : MonoBehaviour
{
    public GameObject characterImagePlane;
    public GameObject pointerContainer;

    private void ShowGcImage()
    {
        if (characterImagePlane != null)
        {
            characterImagePlane.SetActive(true);
        }
    }

    private void ResetGcImage()
    {
        if (characterImagePlane != null)
        {
            characterImagePlane.SetActive(false);
        }
    }

    public void SetGcImage(int characterId)
    {
        if (characterImagePlane == null)
        {
            return;
        }

        // Id 0 stands for no character and hides the image; any other id looks up the character,
        // then its hexagon sprite by key.
        if (characterId == 0)
        {
            ResetGcImage();
            return;
        }

        ShowGcImage();

        var character = CharacterManager.Instance.GetCharacterById(characterId);
        var gcSprite = CharacterManager.Instance.GetCharacterHexSprite(character.key);
        characterImagePlane.GetComponent<SpriteRenderer>().sprite = gcSprite;
    }

    public void SetPointerHeight(float height)
    {
        if (pointerContainer == null)
        {
            return;
        }

        var pos = pointerContainer.transform.localPosition;
        pos.z = height;
        pointerContainer.transform.localPosition = pos;
    }

    public void HidePointer()
    {
        if (pointerContainer != null)
        {
            pointerContainer.SetActive(false);
        }
    }
}
