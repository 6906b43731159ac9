/*
 * Almost every helper reduces to Animate, which tweens a progress value from 0 to 1 over the
 * duration with an ease and hands each step to a callback. The public methods map that progress
 * onto floats or vectors with Lerp and pass the result to the caller's onUpdate. SlideIn instead
 * moves the transform directly with DOLocalMoveX.
 */
using System;
using System.Threading;
using DG.Tweening;
using UniRx.Async;
using UnityEngine;

/// <summary>
/// Animates a value from one end to the other through a DOTween tween, handing each step to the caller.
/// </summary>
public class AnimationUtil : Singleton<AnimationUtil>
{
    /// <summary>
    /// SlideIn's direction: LeftDirection starts the target left of its place, RightDirection right
    /// of it.
    /// </summary>
    public const int LeftDirection = -1;
    public const int RightDirection = 1;

    public UniTask AnimateChange(float from, float to, float duration, Action<float> onUpdate)
    {
        return Animate(duration, Ease.Linear, t => onUpdate(Mathf.Lerp(from, to, t)));
    }

    public UniTask AnimateChangeSmooth(float from, float to, float duration, Action<float> onUpdate, CancellationToken cancellationToken)
    {
        return Animate(duration, Ease.OutSine, t => onUpdate(Mathf.Lerp(from, to, t)), cancellationToken);
    }

    public async UniTask AnimateChangeBounce(float from, float to, float duration, Action<float> onUpdate, float bounceDistance, float bounceDuration)
    {
        // Overshoots past the target and then settles: 0 to 10 with bounceDistance 2 goes to 12,
        // then back to 10. When to equals from, Mathf.Sign gives 1, so it overshoots upward.
        var overshoot = to + Mathf.Sign(to - from) * bounceDistance;
        await AnimateChange(from, overshoot, duration, onUpdate);
        await AnimateChange(overshoot, to, bounceDuration, onUpdate);
    }

    public UniTask AnimateMove(Vector3 from, Vector3 to, float duration, Action<Vector3> onUpdate)
    {
        return Animate(duration, Ease.Linear, t => onUpdate(Vector3.Lerp(from, to, t)));
    }

    public UniTask AnimateMove(Vector3 from, Vector3 to, float duration, Transform target, Action<Transform, Vector3> onUpdate)
    {
        return AnimateMove(from, to, duration, position => onUpdate(target, position));
    }

    public UniTask AnimateMoveSmooth(Vector3 from, Vector3 to, float duration, Action<Vector3> onUpdate)
    {
        return Animate(duration, Ease.OutSine, t => onUpdate(Vector3.Lerp(from, to, t)));
    }

    public async UniTask SlideIn(GameObject target, float distance, float duration, int direction)
    {
        var x = target.transform.localPosition.x;
        // Jumps the target off by distance first, then eases it back to its original x.
        target.transform.localPosition += Vector3.right * (direction * distance);
        await target.transform.DOLocalMoveX(x, duration).SetEase(Ease.OutExpo);
    }

    private static async UniTask Animate(float duration, Ease ease, Action<float> onProgress, CancellationToken cancellationToken = default)
    {
        var progress = 0f;
        var tween = DOTween.To(() => progress, value => onProgress(progress = value), 1f, duration).SetEase(ease);
        // Cancelling kills the tween; the registration is disposed when the await ends, so a later
        // cancel does nothing.
        using (cancellationToken.Register(() => tween.Kill()))
        {
            await tween;
        }
    }
}
