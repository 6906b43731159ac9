// Stand-in for UnityEngine.UI.InputField (Unity UI): holds its text; setting it fires onValueChanged when it changes;
// focus (ActivateInputField / selecting it) and its end (DeactivateInputField / deselecting it) fire onEndEdit as typing
// on a device would. The label and placeholder graphics are updated when set.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, ISubmitHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = string.Empty;
        ContentType m_ContentType;
        Text m_TextComponent;
        Graphic m_Placeholder;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public int characterLimit { get; set; }
        public bool readOnly { get; set; }
        public InputType inputType { get; set; }
        public LineType lineType { get; set; }
        public char asteriskChar { get; set; } = '*';
        public bool isFocused { get; private set; }
        public Text textComponent { get => m_TextComponent; set { m_TextComponent = value; ForceLabelUpdate(); } }
        public Graphic placeholder { get => m_Placeholder; set { m_Placeholder = value; ForceLabelUpdate(); } }

        public ContentType contentType
        {
            get => m_ContentType;
            set
            {
                m_ContentType = value;
                inputType = value == ContentType.Password || value == ContentType.Pin ? InputType.Password : value == ContentType.Autocorrected ? InputType.AutoCorrect : InputType.Standard;
                ForceLabelUpdate();
            }
        }

        public string text { get => m_Text; set => SetText(value, true); }
        public void SetTextWithoutNotify(string input) => SetText(input, false);

        void SetText(string value, bool sendCallback)
        {
            value ??= string.Empty;
            // Unlike Unity, the text is not checked against contentType here, so characters an
            // IntegerNumber or Pin field would refuse are kept.
            if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
            if (m_Text == value) return;
            m_Text = value;
            ForceLabelUpdate();
            if (sendCallback) onValueChanged.Invoke(m_Text);
        }

        public void ForceLabelUpdate()
        {
            if (m_TextComponent != null) m_TextComponent.text = inputType == InputType.Password ? new string(asteriskChar, m_Text.Length) : m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            isFocused = true;
        }

        public void DeactivateInputField()
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
        /// <summary>
        /// Submit ends editing here; Unity's InputField instead starts editing on submit when it is
        /// not focused.
        /// </summary>
        public virtual void OnSubmit(BaseEventData eventData) => DeactivateInputField();
        protected override void OnDisable() { DeactivateInputField(); base.OnDisable(); }
    }
}
