// Stand-in for UnityEngine.UI's selectables (Unity UI): Selectable (states and transitions), Button, Toggle, ToggleGroup,
// Slider, Scrollbar, Dropdown. Events fire as in Unity: a pointer click presses a Button, flips a Toggle or opens a
// Dropdown's list when it is active and interactable, and the value setters fire onValueChanged when the value changes. The graphics a prefab would
// wire up (a Button's image, a Toggle's background and checkmark) are made on first use when nothing set them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    static class UIDefaults
    {
        // The child `name` of owner carrying T, made when missing.
        public static T Child<T>(Component owner, string name) where T : Component
        {
            var t = owner.transform.Find(name);
            if (t != null && t.GetComponent<T>() != null) return t.GetComponent<T>();
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(owner.transform, false);
            return go.AddComponent<T>();
        }
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f), pressedColor = new Color(0.78f, 0.78f, 0.78f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), colorMultiplier = 1, fadeDuration = 0.1f
        };
    }

    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
        public Sprite pressedSprite { get; set; }
        public Sprite selectedSprite { get; set; }
        public Sprite disabledSprite { get; set; }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

        bool m_Interactable = true;
        Graphic m_TargetGraphic;
        bool isPointerInside, isPointerDown, hasSelection;

        public Transition transition { get; set; } = Transition.ColorTint;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public SpriteState spriteState { get; set; }
        public Graphic targetGraphic { get => m_TargetGraphic != null ? m_TargetGraphic : (m_TargetGraphic = DefaultGraphic()); set => m_TargetGraphic = value; }
        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }

        /// <summary>
        /// Unity's targetGraphic getter returns only what was assigned; finding a Graphic here, or
        /// adding an Image when there is none, is done by this stub alone.
        /// </summary>
        protected virtual Graphic DefaultGraphic() => GetComponent<Graphic>() ?? gameObject.AddComponent<Image>();

        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                // EventSystem.current is used without the null check Unity's setter makes, and the
                // selection is cleared from this component's own flag rather than by comparing the
                // current selected object.
                if (!value && hasSelection) EventSystem.current.SetSelectedGameObject(null);
                DoStateTransition(currentSelectionState, false);
            }
        }

        /// <summary>
        /// Only the flag counts here; Unity also returns false when a parent CanvasGroup blocks
        /// interaction.
        /// </summary>
        public virtual bool IsInteractable() => m_Interactable;

        protected SelectionState currentSelectionState =>
            !IsInteractable() ? SelectionState.Disabled : isPointerDown ? SelectionState.Pressed : hasSelection ? SelectionState.Selected
            : isPointerInside ? SelectionState.Highlighted : SelectionState.Normal;

        protected override void OnEnable() { base.OnEnable(); DoStateTransition(currentSelectionState, true); }
        protected override void OnDisable() { isPointerInside = isPointerDown = hasSelection = false; base.OnDisable(); }

        // Unity tints or swaps the target graphic here; nothing is drawn, so only subclasses act.
        protected virtual void DoStateTransition(SelectionState state, bool instant) { }

        void Evaluate() { if (IsActive()) DoStateTransition(currentSelectionState, false); }

        public virtual void Select() { if (!EventSystem.current.alreadySelecting) EventSystem.current.SetSelectedGameObject(gameObject); }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable()) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            isPointerDown = true;
            Evaluate();
        }

        public virtual void OnPointerUp(PointerEventData eventData) { if (eventData.button != PointerEventData.InputButton.Left) return; isPointerDown = false; Evaluate(); }
        public virtual void OnPointerEnter(PointerEventData eventData) { isPointerInside = true; Evaluate(); }
        public virtual void OnPointerExit(PointerEventData eventData) { isPointerInside = false; Evaluate(); }
        public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; Evaluate(); }
        public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; Evaluate(); }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        void Press() { if (IsActive() && IsInteractable()) m_OnClick.Invoke(); }

        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) Press(); }
        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ToggleTransition { None, Fade }
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        public ToggleTransition toggleTransition = ToggleTransition.Fade;
        public ToggleEvent onValueChanged = new ToggleEvent();
        Graphic m_Graphic;
        ToggleGroup m_Group;
        [SerializeField] bool m_IsOn;

        public Graphic graphic { get => m_Graphic != null ? m_Graphic : (m_Graphic = UIDefaults.Child<Image>(this, "Checkmark")); set => m_Graphic = value; }
        protected override Graphic DefaultGraphic() => UIDefaults.Child<Image>(this, "Background");

        public ToggleGroup group { get => m_Group; set => SetToggleGroup(value, true); }
        public bool isOn { get => m_IsOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        protected override void OnEnable() { base.OnEnable(); SetToggleGroup(m_Group, false); }
        protected override void OnDisable() { SetToggleGroup(null, false); base.OnDisable(); }

        void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            m_Group?.UnregisterToggle(this);
            if (setMemberValue) m_Group = newGroup;
            if (newGroup != null && IsActive())
            {
                newGroup.RegisterToggle(this);
                if (isOn) newGroup.NotifyToggleOn(this);
            }
        }

        void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive() && (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)))
            {
                m_IsOn = true;
                m_Group.NotifyToggleOn(this, sendCallback);
            }
            // Unity also fades the checkmark graphic in or out here, instantly when
            // toggleTransition is None; this stub never touches graphic.
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }

        void InternalToggle() { if (IsActive() && IsInteractable()) isOn = !isOn; }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) InternalToggle(); }
        public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();
    }

    public class ToggleGroup : UIBehaviour
    {
        readonly List<Toggle> m_Toggles = new List<Toggle>();
        public bool allowSwitchOff { get; set; }

        public void RegisterToggle(Toggle toggle) { if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle); }
        public void UnregisterToggle(Toggle toggle) => m_Toggles.Remove(toggle);

        /// <summary>
        /// Unity throws ArgumentException when the toggle is not registered in this group; this
        /// stub goes on and turns the other registered toggles off.
        /// </summary>
        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            foreach (var t in m_Toggles.ToArray())
            {
                if (t == toggle) continue;
                if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false);
            }
        }

        public bool AnyTogglesOn() => m_Toggles.Any(t => t.isOn);
        public IEnumerable<Toggle> ActiveToggles() => m_Toggles.Where(t => t.isOn);

        public void SetAllTogglesOff(bool sendCallback = true)
        {
            var old = allowSwitchOff;
            allowSwitchOff = true;
            foreach (var t in m_Toggles.ToArray())
                if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false);
            allowSwitchOff = old;
        }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        float m_Value;
        public SliderEvent onValueChanged = new SliderEvent();
        /// <summary>
        /// Changing minValue or maxValue here leaves value as it is, and there is no drag handling;
        /// Unity re-clamps value to the new range and moves it under the pointer.
        /// </summary>
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1;
        public bool wholeNumbers { get; set; }
        public float value { get => m_Value; set => Set(value, true); }
        public float normalizedValue { get => Mathf.Approximately(minValue, maxValue) ? 0 : Mathf.InverseLerp(minValue, maxValue, value); set => this.value = Mathf.Lerp(minValue, maxValue, value); }
        public void SetValueWithoutNotify(float input) => Set(input, false);

        void Set(float input, bool sendCallback)
        {
            var v = Mathf.Clamp(input, minValue, maxValue);
            if (wholeNumbers) v = Mathf.Round(v);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) onValueChanged.Invoke(v);
        }
    }

    public class Scrollbar : Selectable
    {
        [Serializable] public class ScrollEvent : UnityEvent<float> { }

        float m_Value;
        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();
        /// <summary>
        /// size is not clamped here, while Unity keeps it in 0..1; as with Slider, pointer drags do
        /// not change value.
        /// </summary>
        public float size { get; set; } = 0.2f;
        public int numberOfSteps { get; set; }
        public float value { get => m_Value; set => Set(value, true); }
        public void SetValueWithoutNotify(float input) => Set(input, false);

        void Set(float input, bool sendCallback)
        {
            var v = Mathf.Clamp01(input);
            if (numberOfSteps > 1) v = Mathf.Round(v * (numberOfSteps - 1)) / (numberOfSteps - 1);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) onValueChanged.Invoke(v);
        }
    }

    public class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [Serializable]
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(Sprite image) { this.image = image; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
            public string text { get; set; }
            public Sprite image { get; set; }
        }

        int m_Value;
        GameObject m_List;
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public Text captionText { get; set; }
        public Image captionImage { get; set; }
        public int value { get => m_Value; set => Set(value, true); }
        public void SetValueWithoutNotify(int input) => Set(input, false);

        void Set(int input, bool sendCallback)
        {
            if (input == m_Value || options.Count == 0) return;
            m_Value = Mathf.Clamp(input, 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback) onValueChanged.Invoke(m_Value);
        }

        public void RefreshShownValue()
        {
            var data = m_Value >= 0 && m_Value < options.Count ? options[m_Value] : new OptionData();
            if (captionText != null) captionText.text = data.text ?? "";
            if (captionImage != null) { captionImage.sprite = data.image; captionImage.enabled = data.image != null; }
        }

        public void AddOptions(List<OptionData> newOptions) { options.AddRange(newOptions); RefreshShownValue(); }
        public void AddOptions(List<string> newOptions) => AddOptions(newOptions.Select(s => new OptionData(s)).ToList());
        public void AddOptions(List<Sprite> newOptions) => AddOptions(newOptions.Select(s => new OptionData(s)).ToList());
        public void ClearOptions() { options.Clear(); m_Value = 0; RefreshShownValue(); }

        // The list Unity opens under the drop-down: one button per option, named after it; a click on one picks it
        // (value, onValueChanged) and closes the list.
        public void Show()
        {
            if (!IsActive() || !IsInteractable() || m_List != null) return;
            m_List = new GameObject("list", typeof(RectTransform));
            m_List.transform.SetParent(transform, false);
            for (var i = 0; i < options.Count; i++)
            {
                var index = i;
                var item = new GameObject(options[i].text, typeof(RectTransform));
                item.transform.SetParent(m_List.transform, false);
                item.AddComponent<Button>().onClick.AddListener(() => { value = index; Hide(); });
            }
        }

        /// <summary>
        /// Destroys the list at once; Unity fades it out and destroys it after a short delay.
        /// </summary>
        public void Hide() { if (m_List != null) Destroy(m_List); m_List = null; }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) Show(); }
        public virtual void OnSubmit(BaseEventData eventData) => Show();
    }
}
