/*
 * Shows a prop's sprite, loaded from the resources manager by path, and toggles an optional
 * fragment marker. FadePropImage cross-fades the prop image's alpha.
 */
using UnityEngine;
using UnityEngine.UI;

public class PropImage : MonoBehaviour
{
    [SerializeField] Image imgProp;
    [SerializeField] Image imgFragment;

    public void SetPropImageData(PropImageData propImageData)
    {
        var sprite = (Sprite) Singleton<ResourcesManager>.Instance.GetResources(
            propImageData.ImagePath, typeof(Sprite));
        imgProp.sprite = sprite;
        // The fragment image is optional; prefabs without one only get the sprite.
        if (imgFragment != null)
        {
            imgFragment.gameObject.SetActive(propImageData.IsFragment);
        }
    }

    public void FadePropImage(float alpha, float duration)
    {
        imgProp.CrossFadeAlpha(alpha, duration, true);
    }
}
