/*
 * Keeps a HorizontalLayoutGroup's side padding equal to half of the scaled canvas width minus its
 * first child's width. The first and last items can then be scrolled to the horizontal centre of
 * the screen. The padding is recomputed whenever the children of this transform change.
 */
using Extensions.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Views.Contents.Components
{
    [RequireComponent(typeof(HorizontalLayoutGroup))]
    public sealed class HorizontalContentPaddingFitter : MonoBehaviour
    {
        /// <summary>
        /// Cached in Awake. RequireComponent guarantees the component is present on this object.
        /// </summary>
        private HorizontalLayoutGroup _horizontalLayoutGroup;

        private void Awake()
        {
            _horizontalLayoutGroup = GetComponent<HorizontalLayoutGroup>();
        }

        /// <summary>
        /// Unity calls this when children are added or removed, for example when a list is rebuilt.
        /// </summary>
        private void OnTransformChildrenChanged()
        {
            FitPaddings();
        }

        private void FitPaddings()
        {
            // With no children there is no item width to measure, so the padding is left as it is.
            if (transform.childCount == 0)
                return;

            // Only the first child is measured, so all items are assumed to share that width. For
            // example, a scaled canvas width of 1080 and an item width of 300 give a padding of
            // round(780 / 2) = 390 on each side.
            var itemWidth = transform.GetChild(0).GetComponent<RectTransform>().rect.width;
            var paddingValue = Mathf.RoundToInt((UIUtil.GetScaledCanvasSize().x - itemWidth) / 2f);
            var padding = _horizontalLayoutGroup.padding;
            padding.left = paddingValue;
            padding.right = paddingValue;
            _horizontalLayoutGroup.padding = padding;
        }
    }
}
