/*
 * Slides a bottom menu panel vertically between three anchored Y positions: hidden at minus its
 * height, a partly hidden peek at minus height times bottomHiddenProportion, and shown at 0.
 * SetDragMenu tweens to one of these and raises DragMenuSnapCompleted when it finishes. While
 * dragging, pointer deltas move the panel directly, clamped between peek and shown. On release,
 * whether the drag passed snapThresholdProportion is only reported through DragMenuEnded, so a
 * listener decides the new state and calls SetDragMenu.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Views.Contents.Components
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class BottomDragMenu : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public class DragMenuEndedEvent : UnityEvent<bool> { }
        public class DragMenuSnapCompletedEvent : UnityEvent { }

        [SerializeField] private float snapDurationSeconds = .5f;

        [SerializeField, Range(0f, 1f)] private float snapThresholdProportion = .25f;
        [SerializeField, Range(0f, 1f)] private float bottomHiddenProportion = .75f;

        private Tweener _snapTween;

        private Vector2 _beginDragMousePosition;
        private Vector2 _lastDragMousePosition;

        public DragMenuEndedEvent DragMenuEnded { get; } = new DragMenuEndedEvent();
        public DragMenuSnapCompletedEvent DragMenuSnapCompleted { get; } = new DragMenuSnapCompletedEvent();

        private RectTransform RectTransform => GetComponent<RectTransform>();
        private float RectTransformHeight => RectTransform.rect.height;

        private float HiddenHeight => -RectTransformHeight;
        private float SnapShownHeight => 0;
        /// <summary>
        /// With height 800 and proportion 0.75 this is -600.
        /// </summary>
        private float SnapHiddenHeight => -RectTransformHeight * bottomHiddenProportion;

        public void SetDragMenu(bool isShown, bool isViewing)
        {
            float endPositionY1 = isShown
                ? isViewing ? SnapShownHeight : SnapHiddenHeight
                : HiddenHeight;

            // Kills any running snap so two tweens never drive the position at once; the object is
            // activated first so a panel switched off after hiding can animate back in.
            _snapTween?.Kill();
            RectTransform.gameObject.SetActive(true);
            _snapTween = SnapToPosition(RectTransform, endPositionY1, snapDurationSeconds)
                .OnComplete(() =>
                {
                    _snapTween = null;

                    OnDragMenuSnapCompleted();
                });
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            _beginDragMousePosition = eventData.position;
            _lastDragMousePosition = eventData.position;
        }

        public void OnDrag(PointerEventData eventData)
        {
            // Uses the previous drag position, so each call moves the panel only by the change
            // since the last event.
            float heightDiff = eventData.position.y - _lastDragMousePosition.y;
            DragMoveRectTransform(heightDiff);
            _lastDragMousePosition = eventData.position;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // Measures from where the drag began, giving the total travel of the gesture.
            float heightDiff = eventData.position.y - _beginDragMousePosition.y;
            CheckNeedSnap(heightDiff);
        }

        private static Tweener SnapToPosition(RectTransform rectTransform, float endPosition, float durationSeconds)
        {
            return rectTransform.DOAnchorPosY(endPosition, durationSeconds).SetEase(Ease.OutSine);
        }

        private static float GetDraggedPositionY(RectTransform rectTransform, float dragDiffY, float snapShownHeight, float snapHiddenHeight)
        {
            // snapHiddenHeight is the lower bound and 0 the upper, so dragging cannot lift the
            // panel above shown or push it below the peek into fully hidden.
            return Mathf.Clamp(rectTransform.anchoredPosition.y + dragDiffY, snapHiddenHeight, snapShownHeight);
        }

        private void DragMoveRectTransform(float dragHeightDiff)
        {
            Vector2 position = RectTransform.anchoredPosition;

            float draggedPositionY = GetDraggedPositionY(RectTransform, dragHeightDiff, SnapShownHeight, SnapHiddenHeight);
            position = new Vector2(position.x, draggedPositionY);

            RectTransform.anchoredPosition = position;
        }

        private void CheckNeedSnap(float dragHeightDiff)
        {
            // Direction is ignored: with height 800 and threshold 0.25, a drag of more than 200
            // units up or down reports true.
            bool isNeedSnap = Mathf.Abs(dragHeightDiff / RectTransformHeight) > snapThresholdProportion;
            OnDragMenuEnded(isNeedSnap);
        }

        private void OnDragMenuEnded(bool isNeedSnap)
        {
            DragMenuEnded?.Invoke(isNeedSnap);
        }

        private void OnDragMenuSnapCompleted()
        {
            DragMenuSnapCompleted?.Invoke();
        }
    }
}
