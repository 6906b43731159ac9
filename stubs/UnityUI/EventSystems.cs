// Stand-in for UnityEngine.EventSystems (Unity UI): UIBehaviour, EventSystem (selection; no raycasters, so nothing is
// ever under the pointer), event data, the handler interfaces and ExecuteEvents. UIInput is stand-in only: it plays a
// pointer click, a drag or typed text on an object, for the player's `click`/`type` commands and for tests.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// The EventSystem holds one selection and swaps it by sending deselect to the old object and
    /// select to the new one. ExecuteEvents finds handler components on an object, or on the
    /// nearest parent that has one, and calls them through the static functors, logging any
    /// exception. UIInput builds a fresh PointerEventData for each gesture and drives these calls
    /// in the order a real touch would.
    /// </summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        static EventSystem s_Current;
        GameObject m_Selected;

        public static EventSystem current
        {
            // When there is no EventSystem, this stub creates a new one on an object named
            // EventSystem, while Unity's current returns null.
            get { if (s_Current == null) s_Current = new GameObject("EventSystem").AddComponent<EventSystem>(); return s_Current; }
            set => s_Current = value;
        }

        public bool alreadySelecting { get; private set; }
        public GameObject currentSelectedGameObject => m_Selected;
        public GameObject firstSelectedGameObject { get; set; }

        protected override void OnEnable() { if (s_Current == null) s_Current = this; }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            // A nested call made while a selection is still being sent returns silently here,
            // while Unity logs an error before returning.
            if (alreadySelecting || selected == m_Selected) return;
            alreadySelecting = true;
            ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.deselectHandler);
            m_Selected = selected;
            ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.selectHandler);
            alreadySelecting = false;
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) => raycastResults.Clear();
        public bool IsPointerOverGameObject() => false;
        public bool IsPointerOverGameObject(int pointerId) => false;
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public float distance;
        public Vector2 screenPosition;
        public bool isValid => gameObject != null;
    }

    public class BaseEventData
    {
        protected EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
        public bool used { get; private set; }
        public void Use() => used = true;
        public void Reset() => used = false;
        public GameObject selectedObject { get => m_EventSystem?.currentSelectedGameObject; set => m_EventSystem?.SetSelectedGameObject(value, this); }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public int pointerId { get; set; } = -1;
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 scrollDelta { get; set; }
        public InputButton button { get; set; }
        public int clickCount { get; set; }
        public float clickTime { get; set; }
        public bool eligibleForClick { get; set; }
        public bool dragging { get; set; }
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject rawPointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public Camera enterEventCamera => null;
        public Camera pressEventCamera => null;
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        /// <summary>
        /// Handing a BaseEventData that is not a PointerEventData to a pointer functor fails this
        /// cast with InvalidCastException, which Execute logs. Unity throws ArgumentException from
        /// its own check instead and logs it the same way.
        /// </summary>
        static PointerEventData P(BaseEventData d) => (PointerEventData)d;
        public static readonly EventFunction<IPointerClickHandler> pointerClickHandler = (h, d) => h.OnPointerClick(P(d));
        public static readonly EventFunction<IPointerDownHandler> pointerDownHandler = (h, d) => h.OnPointerDown(P(d));
        public static readonly EventFunction<IPointerUpHandler> pointerUpHandler = (h, d) => h.OnPointerUp(P(d));
        public static readonly EventFunction<IPointerEnterHandler> pointerEnterHandler = (h, d) => h.OnPointerEnter(P(d));
        public static readonly EventFunction<IPointerExitHandler> pointerExitHandler = (h, d) => h.OnPointerExit(P(d));
        public static readonly EventFunction<IInitializePotentialDragHandler> initializePotentialDrag = (h, d) => h.OnInitializePotentialDrag(P(d));
        public static readonly EventFunction<IBeginDragHandler> beginDragHandler = (h, d) => h.OnBeginDrag(P(d));
        public static readonly EventFunction<IDragHandler> dragHandler = (h, d) => h.OnDrag(P(d));
        public static readonly EventFunction<IEndDragHandler> endDragHandler = (h, d) => h.OnEndDrag(P(d));
        public static readonly EventFunction<IScrollHandler> scrollHandler = (h, d) => h.OnScroll(P(d));
        public static readonly EventFunction<ISelectHandler> selectHandler = (h, d) => h.OnSelect(d);
        public static readonly EventFunction<IDeselectHandler> deselectHandler = (h, d) => h.OnDeselect(d);
        public static readonly EventFunction<ISubmitHandler> submitHandler = (h, d) => h.OnSubmit(d);

        // As Unity: the handlers are the components of the object that are active and enabled (plain components always).
        static List<T> Handlers<T>(GameObject go) where T : IEventSystemHandler
        {
            var list = new List<T>();
            if (go == null || !go.activeInHierarchy) return list;
            foreach (var c in go.GetComponents<Component>())
                if (c is T h && (!(c is Behaviour b) || b.isActiveAndEnabled)) list.Add(h);
            return list;
        }

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handlers = Handlers<T>(target);
            foreach (var h in handlers)
            {
                try { functor(h, eventData); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return handlers.Count > 0;
        }

        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler => Handlers<T>(go).Count > 0;

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
                if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
            return null;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            var go = GetEventHandler<T>(root);
            if (go != null) Execute(go, eventData, callbackFunction);
            return go;
        }
    }

    // Stand-in only: what a finger on the screen would do to one object (the object must be active in the hierarchy).
    public static class UIInput
    {
        static PointerEventData Pointer(GameObject go) => new PointerEventData(EventSystem.current) { pointerId = 0, eligibleForClick = true, clickCount = 1, pointerEnter = go };

        // A tap: pointer enter, down, up, click and exit, each sent to the nearest handler up the hierarchy.
        // Returns true when something handled the click.
        public static bool Click(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) return false;
            var e = Pointer(go);
            ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.pointerEnterHandler);
            e.pointerPress = ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.pointerDownHandler) ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
            e.rawPointerPress = go;
            if (e.pointerPress != null) ExecuteEvents.Execute(e.pointerPress, e, ExecuteEvents.pointerUpHandler);
            var clicked = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
            if (clicked != null) ExecuteEvents.Execute(clicked, e, ExecuteEvents.pointerClickHandler);
            ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.pointerExitHandler);
            return clicked != null;
        }

        // A drag by delta (screen pixels) in one step: begin, drag, end. Returns true when something handled the drag.
        public static bool Drag(GameObject go, Vector2 delta)
        {
            if (go == null || !go.activeInHierarchy) return false;
            var e = Pointer(go);
            ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.pointerDownHandler);
            e.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(go);
            if (e.pointerDrag == null) return false;
            ExecuteEvents.Execute(e.pointerDrag, e, ExecuteEvents.initializePotentialDrag);
            e.dragging = true;
            ExecuteEvents.Execute(e.pointerDrag, e, ExecuteEvents.beginDragHandler);
            e.delta = delta;
            e.position += delta;
            ExecuteEvents.Execute(e.pointerDrag, e, ExecuteEvents.dragHandler);
            e.dragging = false;
            ExecuteEvents.Execute(e.pointerDrag, e, ExecuteEvents.endDragHandler);
            ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.pointerUpHandler);
            return true;
        }

        // Typing into the InputField or TMP_InputField on the object or its nearest parent: it is selected (focused), its text is set
        // (onValueChanged) and editing ends (onEndEdit). Returns false when there is no field that takes input.
        public static bool Type(GameObject go, string text)
        {
            if (go == null || !go.activeInHierarchy) return false;
            var field = go.GetComponentInParent<InputField>();
            if (field != null)
            {
                if (!field.IsActive() || !field.IsInteractable() || field.readOnly) return false;
                field.Select();
                field.ActivateInputField();
                field.text = text;
                field.DeactivateInputField();
                return true;
            }
            var tmp = go.GetComponentInParent<TMPro.TMP_InputField>();
            if (tmp == null || !tmp.IsActive() || !tmp.IsInteractable() || tmp.readOnly) return false;
            tmp.Select();
            tmp.ActivateInputField();
            tmp.text = text;
            tmp.DeactivateInputField();
            return true;
        }
    }
}
