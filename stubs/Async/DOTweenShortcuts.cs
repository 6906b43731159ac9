// Stand-in for DOTween's shortcuts (DG.Tweening: ShortcutExtensions on Transform, DOTweenModuleUI on RectTransform,
// Image and ScrollRect, and DOTween Pro's DOFade on TMP_Text).
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static Tweener Axis(Func<Vector3> get, Action<Vector3> set, int axis, float end, float duration) =>
            Tweener.To(() => get()[axis], v => { var p = get(); p[axis] = v; set(p); }, end, duration);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            Tweener.To(() => target.localScale, v => target.localScale = v, endValue, duration, Vector3.LerpUnclamped);

        /// <summary>
        /// DOTween's DOMove also takes an optional snapping flag that rounds the tweened values to
        /// whole numbers. This stub has no such parameter, and neither do its other move and
        /// anchor-position shortcuts, so calls that pass snapping will not compile against it.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration) =>
            Tweener.To(() => target.position, v => target.position = v, endValue, duration, Vector3.LerpUnclamped);

        public static Tweener DOMoveY(this Transform target, float endValue, float duration) =>
            Axis(() => target.position, v => target.position = v, 1, endValue, duration);

        public static Tweener DOMoveZ(this Transform target, float endValue, float duration) =>
            Axis(() => target.position, v => target.position = v, 2, endValue, duration);

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration) =>
            Axis(() => target.localPosition, v => target.localPosition = v, 0, endValue, duration);

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration) =>
            Axis(() => target.localPosition, v => target.localPosition = v, 1, endValue, duration);

        public static Tweener DORotateQuaternion(this Transform target, Quaternion endValue, float duration) =>
            Tweener.To(() => target.rotation, v => target.rotation = v, endValue, duration, Quaternion.LerpUnclamped);
    }

    public static class DOTweenModuleUI
    {
        static Tweener Axis(Func<Vector2> get, Action<Vector2> set, int axis, float end, float duration) =>
            Tweener.To(() => get()[axis], v => { var p = get(); p[axis] = v; set(p); }, end, duration);

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration) =>
            Axis(() => target.anchoredPosition, v => target.anchoredPosition = v, 0, endValue, duration);

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration) =>
            Axis(() => target.anchoredPosition, v => target.anchoredPosition = v, 1, endValue, duration);

        public static Tweener DOPivotX(this RectTransform target, float endValue, float duration) =>
            Axis(() => target.pivot, v => target.pivot = v, 0, endValue, duration);

        public static Tweener DOPivotY(this RectTransform target, float endValue, float duration) =>
            Axis(() => target.pivot, v => target.pivot = v, 1, endValue, duration);

        public static Tweener DOAnchorMin(this RectTransform target, Vector2 endValue, float duration) =>
            Tweener.To(() => target.anchorMin, v => target.anchorMin = v, endValue, duration, Vector2.LerpUnclamped);

        public static Tweener DOFade(this Image target, float endValue, float duration) =>
            Tweener.To(() => target.color.a, a => { var c = target.color; c.a = a; target.color = c; }, endValue, duration);

        public static Tweener DOHorizontalNormalizedPos(this ScrollRect target, float endValue, float duration) =>
            Tweener.To(() => target.horizontalNormalizedPosition, v => target.horizontalNormalizedPosition = v, endValue, duration);

        public static Tweener DOVerticalNormalizedPos(this ScrollRect target, float endValue, float duration) =>
            Tweener.To(() => target.verticalNormalizedPosition, v => target.verticalNormalizedPosition = v, endValue, duration);
    }

    public static class ShortcutExtensionsTMPText
    {
        public static Tweener DOFade(this TMP_Text target, float endValue, float duration) =>
            Tweener.To(() => target.color.a, a => { var c = target.color; c.a = a; target.color = c; }, endValue, duration);
    }
}
