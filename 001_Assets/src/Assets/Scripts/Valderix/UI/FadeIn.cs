/*
 * Fades the alpha of a set of UI images and texts in or out together over fadeSeconds. StartFade
 * stores the duration and direction in fields that every per-element fade reads, then starts all
 * fades at once without the caller awaiting them. A fade-in animates from 0 up to each element's
 * current alpha, so that alpha must already hold the target value. ResetImageAlpha and
 * ResetTextAlpha set it directly.
 */
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class FadeIn : MonoBehaviour
{
    public Image[] fadeImages;
    public Text[] fadeTexts;
    public float fadeSeconds = 1f;
    public bool isFadeIn = true;

    public void StartFade(float fadeTime, bool isFadeInAction)
    {
        fadeSeconds = fadeTime;
        isFadeIn = isFadeInAction;
        Fade();
    }

    public void SetGroupImage(GameObject parentGameObject)
    {
        if (parentGameObject == null)
        {
            return;
        }
        // GetComponentsInChildren also returns an Image on the parent itself and by default skips
        // inactive children. The result replaces fadeImages.
        var fi = parentGameObject.GetComponentsInChildren<Image>();

        fadeImages = new Image[fi.Length];
        fi.CopyTo(fadeImages, 0);
    }

    public void ResetImageAlpha(float alpha)
    {
        foreach (var t in fadeImages)
        {
            if (t == null)
            {
                continue;
            }

            var c = t.color;
            c = new Color(c.r, c.g, c.b, alpha);
            t.color = c;
        }
    }

    public void ResetTextAlpha(float alpha)
    {
        foreach (var t in fadeTexts)
        {
            if (t == null)
            {
                continue;
            }

            var c = t.color;
            c = new Color(c.r, c.g, c.b, alpha);
            t.color = c;
        }
    }

    private async void Fade()
    {
        // Both arrays must be non-null. If both are empty, nothing animates.
        if (fadeImages.Length == 0 && fadeTexts.Length == 0)
        {
            return;
        }

        var fadeImageTasks = fadeImages.Select(Fade).ToArray();
        var fadeTextTasks = fadeTexts.Select(Fade).ToArray();
        await UniTask.WhenAll(fadeImageTasks.Concat(fadeTextTasks).ToArray());
    }

    private async UniTask Fade(Image go)
    {
        if (go == null)
        {
            return;
        }

        var image = go.GetComponent<Image>();
        if (image == null)
        {
            return;
        }

        var color = image.color;
        // Example: an alpha of 0.8 fades in from 0 to 0.8 and out from 0.8 to 0. An element
        // already at 0 fades in from 0 to 0 and stays invisible.
        var from = isFadeIn ? 0f : color.a;
        var to = isFadeIn ? color.a : 0f;

        // Only alpha is written on each step, so colour changes made elsewhere during the fade are
        // kept.
        System.Action<float> onUpdateAction = (float value) =>
        {
            var color2 = image.color;
            color2.a = value;
            image.color = color2;
        };

        await AnimationUtil.Instance.AnimateChangeSmooth(from, to, fadeSeconds, onUpdateAction, default(System.Threading.CancellationToken));
    }

    private async UniTask Fade(Text text)
    {
        if (text == null)
        {
            return;
        }

        var color = text.color;
        var from = isFadeIn ? 0f : color.a;
        var to = isFadeIn ? color.a : 0f;

        System.Action<float> onUpdateAction = (float value) =>
        {
            var color2 = text.color;
            color2.a = value;
            text.color = color2;
        };
        
        await AnimationUtil.Instance.AnimateChangeSmooth(from, to, fadeSeconds, onUpdateAction, default(System.Threading.CancellationToken));
    }
}
