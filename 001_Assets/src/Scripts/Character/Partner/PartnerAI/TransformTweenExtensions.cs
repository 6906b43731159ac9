using DG.Tweening;
using UnityEngine;

public static class TransformTweenExtensions
{
    /// <summary>
    /// Moves to endValue in numJumps hops that rise jumpPower toward the camera (-z) over the map plane.
    /// </summary>
    public static Tweener DOJumpZ(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration)
    {
        var startValue = target.position;
        return DOTween.To(() => 0f, t =>
        {
            var position = Vector3.Lerp(startValue, endValue, t);
            position.z -= jumpPower * Mathf.Sin(Mathf.PI * (t * numJumps % 1f));
            target.position = position;
        }, 1f, duration).SetEase(Ease.Linear);
    }
}
