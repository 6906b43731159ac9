/*
 * Scale, fade, rotate and slide effects on UI objects; each returns a task that ends when its
 * tween ends. Most methods jump the target to the start value first, so calling one mid-animation
 * restarts it. Rotate and Fade run through AnimationUtil's progress callback, and the rest are
 * DOTween tweens on the transform. SlideDisplacement alone keeps state: the first y it sees for
 * each rect stays that rect's resting place.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI effects (scale, fade, slide) as DOTween tweens that the callers await.
/// </summary>
public class EffectUtil : Singleton<EffectUtil>
{
    private const float DefaultScaleDuration = 0.1f;
    /// <summary>
    /// Bounce grows to 1.2 times the current scale and back, each half taking half the duration:
    /// scale 1 and 0.4 s reach 1.2 at 0.2 s.
    /// </summary>
    private const float BounceScale = 1.2f;

    // where each rect slid by SlideDisplacement rests when shown
    private readonly Dictionary<RectTransform, float> _slideOrigins = new Dictionary<RectTransform, float>();

    public async UniTask Bounce(GameObject target, float duration)
    {
        // Reads the current scale, so bouncing during a bounce makes the grown scale the new base.
        var scale = target.transform.localScale;
        await DOTween.Sequence()
            .Append(target.transform.DOScale(scale * BounceScale, duration / 2))
            .Append(target.transform.DOScale(scale, duration / 2));
    }

    public async UniTask ChangeScale(GameObject target, Vector3 from, Vector3 to, float duration = DefaultScaleDuration)
    {
        target.transform.localScale = from;
        await target.transform.DOScale(to, duration);
    }

    public async UniTask Scale(GameObject target, float duration, bool isOpen)
    {
        target.transform.localScale = isOpen ? Vector3.zero : Vector3.one;
        await target.transform.DOScale(isOpen ? Vector3.one : Vector3.zero, duration).SetEase(isOpen ? Ease.OutExpo : Ease.InExpo);
    }

    public async UniTask ScaleBounce(GameObject target, float duration)
    {
        target.transform.localScale = Vector3.zero;
        await target.transform.DOScale(Vector3.one, duration).SetEase(Ease.OutBack);
    }

    public UniTask Rotate(GameObject target, Vector3 from, Vector3 to, float duration)
    {
        return Singleton<AnimationUtil>.Instance.AnimateMove(from, to, duration, angles => target.transform.localEulerAngles = angles);
    }

    public UniTask Fade(GameObject target, float duration, bool isFadeIn = false)
    {
        return Singleton<AnimationUtil>.Instance.AnimateChange(isFadeIn ? 0f : 1f, isFadeIn ? 1f : 0f, duration, alpha => SetGameObjectOpacity(target, alpha));
    }

    public UniTask FadeList(List<GameObject> targets, float duration, bool isFadeIn)
    {
        // All fades run at once, and the task ends when the last one does.
        return UniTask.WhenAll(targets.Select(target => Fade(target, duration, isFadeIn)));
    }

    public void SetGameObjectOpacity(GameObject target, float opacity)
    {
        // Includes inactive children and changes only alpha.
        foreach (var graphic in target.GetComponentsInChildren<Graphic>(true))
        {
            var color = graphic.color;
            color.a = opacity;
            graphic.color = color;
        }
    }

    /// <summary>Slides the rect out of (or into) its place by the container's size, sideways or up/down.</summary>
    public async UniTask Slide(RectTransform target, RectTransform container, float duration, bool isHorizontal, bool direction, bool isSlideIn)
    {
        var position = isHorizontal ? target.anchoredPosition.x : target.anchoredPosition.y;
        // With width 800 and direction true, sliding in goes from x+800 to x and sliding out from
        // x to x-800; false mirrors this.
        var distance = (isHorizontal ? container.rect.width : container.rect.height) * (direction ? 1 : -1);
        var tween = isSlideIn
            ? MoveAnchor(target, isHorizontal, position + distance, position, duration)
            : MoveAnchor(target, isHorizontal, position, position - distance, duration);
        await tween.SetEase(Ease.OutExpo);
    }

    /// <summary>Slides the rect up into its place, or down out of it; forceSlide starts from the far end.</summary>
    public async UniTask SlideDisplacement(RectTransform target, float displacement, float time, bool forceSlide = true, bool moveUp = true, bool fade = false)
    {
        if (!_slideOrigins.TryGetValue(target, out var origin))
        {
            // Recorded on first use only, so later moves of the rect by other code do not change
            // its origin.
            _slideOrigins[target] = origin = target.anchoredPosition.y;
        }
        var to = moveUp ? origin : origin - displacement;
        // With origin 0 and displacement 300, up goes from -300 to 0 and down from 0 to -300;
        // forceSlide false starts from wherever the rect is now, which allows reversing mid-slide.
        var from = forceSlide ? (moveUp ? origin - displacement : origin) : target.anchoredPosition.y;
        var slide = MoveAnchor(target, false, from, to, time).SetEase(Ease.OutExpo);
        if (fade)
        {
            // The slide tween is already running, so the fade (in when moving up, out when moving
            // down) plays alongside it.
            await Fade(target.gameObject, time, moveUp);
        }
        await slide;
    }

    private static Tweener MoveAnchor(RectTransform target, bool isHorizontal, float from, float to, float duration)
    {
        var position = target.anchoredPosition;
        // The start position is set at once, so the target jumps before the tween's first frame.
        target.anchoredPosition = isHorizontal ? new Vector2(from, position.y) : new Vector2(position.x, from);
        return isHorizontal ? target.DOAnchorPosX(to, duration) : target.DOAnchorPosY(to, duration);
    }
}
