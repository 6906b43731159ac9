// Stand-in for UnityEngine.UI.ScrollRect (Unity UI): holds the normalized scroll position (setting it fires
// onValueChanged); a drag moves it by the drag's delta over the part of the content that sticks out of the viewport
// (from the RectTransforms' sizes). The viewport and content are made on first use when nothing set them.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        RectTransform m_Content, m_Viewport;
        Vector2 m_Position = new Vector2(0, 1);

        public RectTransform viewport { get => m_Viewport != null ? m_Viewport : (m_Viewport = UIDefaults.Child<RectTransform>(this, "Viewport")); set => m_Viewport = value; }
        public RectTransform content { get => m_Content != null ? m_Content : (m_Content = UIDefaults.Child<RectTransform>(viewport, "Content")); set => m_Content = value; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public float elasticity { get; set; } = 0.1f;
        public bool inertia { get; set; } = true;
        public float decelerationRate { get; set; } = 0.135f;
        public Scrollbar horizontalScrollbar { get; set; }
        public Scrollbar verticalScrollbar { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
        public Vector2 velocity { get; set; }

        public Vector2 normalizedPosition { get => m_Position; set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); } }
        public float horizontalNormalizedPosition { get => m_Position.x; set => SetNormalizedPosition(value, 0); }
        public float verticalNormalizedPosition { get => m_Position.y; set => SetNormalizedPosition(value, 1); }

        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (m_Position[axis] == value) return;
            m_Position[axis] = value;
            if (axis == 0 && horizontalScrollbar != null) horizontalScrollbar.SetValueWithoutNotify(value);
            if (axis == 1 && verticalScrollbar != null) verticalScrollbar.SetValueWithoutNotify(value);
            onValueChanged.Invoke(m_Position);
        }

        public void StopMovement() => velocity = Vector2.zero;

        // How far the content can move along an axis (content size minus viewport size).
        float Span(int axis) => content.rect.size[axis] - viewport.rect.size[axis];

        void Move(Vector2 delta)
        {
            for (int axis = 0; axis < 2; axis++)
            {
                if (!(axis == 0 ? horizontal : vertical) || Span(axis) <= 0) continue;
                var p = m_Position[axis] - delta[axis] / Span(axis);
                // Elastic is clamped like Clamped here; Unity lets Elastic content go past its
                // bounds and springs it back by elasticity.
                SetNormalizedPosition(movementType == MovementType.Unrestricted ? p : Mathf.Clamp01(p), axis);
            }
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) => velocity = Vector2.zero;
        /// <summary>
        /// Begin and end are empty, so movement stops as soon as the drag does; Unity keeps moving
        /// the content by velocity after a drag when inertia is on.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { if (IsActive() && eventData.button == PointerEventData.InputButton.Left) Move(eventData.delta); }
        public virtual void OnEndDrag(PointerEventData eventData) { }
    }
}
