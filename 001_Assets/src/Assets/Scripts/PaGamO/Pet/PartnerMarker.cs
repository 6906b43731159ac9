/*
 * Shows the marker object and tints the first SpriteRenderer found on it or its children with the
 * valid or invalid colour; UnMark only hides the marker, so the last tint stays.
 */
using UnityEngine;

public class PartnerMarker : MonoBehaviour
{
    [SerializeField]
    private GameObject markObject;
    [SerializeField]
    private Color markColorValid;
    [SerializeField]
    private Color markColorInValid;

    public void Mark(bool isValid)
    {
        markObject.SetActive(true);

        var spriteRenderer = markObject.GetComponentInChildren<SpriteRenderer>();

        if (spriteRenderer != null)
        {
            spriteRenderer.color = isValid ? markColorValid : markColorInValid;
        }
    }

    public void UnMark()
    {
        markObject.SetActive(false);
    }
}
