// Stand-in for TextMesh Pro (TMPro): TMP_Text / TextMeshProUGUI / TextMeshPro hold their text; the text preprocessor is
// applied when the text (or the preprocessor) is set, and textInfo.linkInfo is filled from the <link="id">…</link> tags of
// the processed text. There is no layout, so FindIntersectingLink finds no link (-1). TMP_InputField behaves as
// UnityEngine.UI.InputField, with onSelect/onDeselect.
// TMP_Text is not abstract here, so that scene data (placeholders) can fill TMP_Text fields.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, Left = 513, Center = 514, Right = 516,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100
    }

    public interface ITextPreprocessor
    {
        string PreprocessText(string text);
    }

    public struct TMP_LinkInfo
    {
        public TMP_Text textComponent;
        public int hashCode;
        public int linkIdFirstCharacterIndex;
        public int linkIdLength;
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;
        internal string id, linkText;
        public string GetLinkID() => id ?? string.Empty;
        public string GetLinkText() => linkText ?? string.Empty;
    }

    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount;
        public int linkCount;
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
    }

    public class TMP_Text : MaskableGraphic
    {
        static readonly Regex s_Tags = new Regex(@"<[^<>\s][^<>]*>");
        static readonly Regex s_Links = new Regex(@"<link=(""?)([^"">]*)\1>(.*?)</link>", RegexOptions.Singleline);

        [SerializeField] protected string m_text = string.Empty;
        ITextPreprocessor m_Preprocessor;
        string m_Parsed = string.Empty;

        public virtual string text
        {
            get => m_text;
            set { value ??= string.Empty; if (m_text == value) return; m_text = value; ForceMeshUpdate(); }
        }
        public void SetText(string sourceText) => text = sourceText;
        public ITextPreprocessor textPreprocessor { get => m_Preprocessor; set { m_Preprocessor = value; ForceMeshUpdate(); } }
        public TMP_TextInfo textInfo { get; } = new TMP_TextInfo();
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public float fontSize { get; set; } = 36;
        public float lineSpacing { get; set; }
        public bool richText { get; set; } = true;
        public bool enableWordWrapping { get; set; } = true;
        public float preferredWidth => TextGrid.Size(m_Parsed, fontSize, 1 + lineSpacing / 100, 0).x;
        public float preferredHeight => TextGrid.Size(m_Parsed, fontSize, 1 + lineSpacing / 100, enableWordWrapping && rectTransform != null ? rectTransform.rect.width : 0).y;
        public string GetParsedText() => m_Parsed;

        // Parses the text as TMP does before generating the mesh: preprocessor, rich-text tags, links.
        public void ForceMeshUpdate()
        {
            var source = m_Preprocessor != null ? m_Preprocessor.PreprocessText(m_text) : m_text;
            string Strip(string s) => richText ? s_Tags.Replace(s, "") : s;
            m_Parsed = Strip(source);
            var links = new List<TMP_LinkInfo>();
            if (richText)
                foreach (Match m in s_Links.Matches(source))
                {
                    var id = m.Groups[2].Value;
                    // In this stub, linkIdFirstCharacterIndex stays 0 and hashCode comes from
                    // string.GetHashCode, whereas TMP sets the ID's position in the source text
                    // and stores its own hash of the link ID.
                    links.Add(new TMP_LinkInfo
                    {
                        textComponent = this, id = id, hashCode = id.GetHashCode(), linkIdLength = id.Length,
                        linkText = Strip(m.Groups[3].Value), linkTextfirstCharacterIndex = Strip(source.Substring(0, m.Index)).Length,
                        linkTextLength = Strip(m.Groups[3].Value).Length
                    });
                }
            textInfo.textComponent = this;
            textInfo.characterCount = m_Parsed.Length;
            textInfo.linkCount = links.Count;
            textInfo.linkInfo = links.ToArray();
            SetVerticesDirty();
        }
    }

    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }

    public static class TMP_TextUtilities
    {
        /// <summary>
        /// Always -1 in this stub, so no link is ever hit; TMP instead tests the position against
        /// the laid-out characters of each link and returns the index of the link that was hit.
        /// </summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera) => -1;
    }

    public class TMP_InputField : Selectable, ISubmitHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = string.Empty;
        TMP_Text m_TextComponent;
        Graphic m_Placeholder;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();
        public ContentType contentType { get; set; }
        public int characterLimit { get; set; }
        public bool readOnly { get; set; }
        public char asteriskChar { get; set; } = '*';
        public bool isFocused { get; private set; }
        public TMP_Text textComponent { get => m_TextComponent; set { m_TextComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get => m_Placeholder; set { m_Placeholder = value; UpdateLabel(); } }

        /// <summary>
        /// In this stub the text changes only through this property or SetTextWithoutNotify,
        /// whereas the TMP field also edits it from keyboard input while focused.
        /// </summary>
        public string text { get => m_Text; set => SetText(value, true); }
        public void SetTextWithoutNotify(string input) => SetText(input, false);

        void SetText(string value, bool sendCallback)
        {
            value ??= string.Empty;
            if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
            if (m_Text == value) return;
            m_Text = value;
            UpdateLabel();
            if (sendCallback) onValueChanged.Invoke(m_Text);
        }

        void UpdateLabel()
        {
            var hidden = contentType == ContentType.Password || contentType == ContentType.Pin;
            if (m_TextComponent != null) m_TextComponent.text = hidden ? new string(asteriskChar, m_Text.Length) : m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }

        public void ActivateInputField()
        {
            // Focus is set at once here, whereas TMP_InputField only marks the field to activate
            // on its next update.
            if (!IsActive() || !IsInteractable()) return;
            isFocused = true;
        }

        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); onSelect.Invoke(m_Text); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); onDeselect.Invoke(m_Text); base.OnDeselect(eventData); }
        public virtual void OnSubmit(BaseEventData eventData) { if (isFocused) onSubmit.Invoke(m_Text); DeactivateInputField(); }
        protected override void OnDisable() { DeactivateInputField(); base.OnDisable(); }
    }
}
