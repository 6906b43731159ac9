// Stand-in for UnityEngine.UI's graphics (Unity UI): Graphic, MaskableGraphic, Image, Text, VertexHelper, UIVertex,
// Shadow, RectMask2D. Nothing is drawn: graphics hold their values, and a graphic whose look changed gets its mesh
// rebuilt once a frame (as Unity does before rendering), so Text subclasses that read the mesh in OnPopulateMesh work.
// Text lays its characters out on a simple grid (fontSize/2 wide, fontSize*1.15 high) for the mesh and preferred size.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Color32 color;
        public Vector4 uv0;
    }
}

namespace UnityEngine.UI
{
    public class VertexHelper : IDisposable
    {
        readonly List<UIVertex> m_Verts = new List<UIVertex>();
        readonly List<int> m_Indices = new List<int>();
        public int currentVertCount => m_Verts.Count;
        public int currentIndexCount => m_Indices.Count;
        public void Clear() { m_Verts.Clear(); m_Indices.Clear(); }
        public void PopulateUIVertex(ref UIVertex vertex, int i) => vertex = m_Verts[i];
        public void SetUIVertex(UIVertex vertex, int i) => m_Verts[i] = vertex;
        public void AddVert(UIVertex v) => m_Verts.Add(v);
        public void AddVert(Vector3 position, Color32 color, Vector4 uv0) => m_Verts.Add(new UIVertex { position = position, color = color, uv0 = uv0 });
        public void AddTriangle(int idx0, int idx1, int idx2) { m_Indices.Add(idx0); m_Indices.Add(idx1); m_Indices.Add(idx2); }
        public void Dispose() => Clear();
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        static readonly HashSet<Graphic> s_Dirty = new HashSet<Graphic>();
        static bool s_Hooked;
        static Texture2D s_WhiteTexture;

        [SerializeField] protected Color m_Color = Color.white;
        float m_Alpha = 1;

        public virtual Color color { get => m_Color; set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
        public virtual Texture mainTexture => s_WhiteTexture ??= new Texture2D(4, 4) { name = "UnityWhite" };

        protected override void OnEnable() { base.OnEnable(); SetAllDirty(); }

        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); }
        /// <summary>
        /// Empty in this stub, so nothing is relaid out when a graphic changes; Unity's Graphic
        /// marks the layout for rebuild here.
        /// </summary>
        public virtual void SetLayoutDirty() { }
        public virtual void SetMaterialDirty() { }

        public virtual void SetVerticesDirty()
        {
            s_Dirty.Add(this);
            if (s_Hooked) return;
            s_Hooked = true;
            FrameLoop.AddPerFrame(() =>
            {
                var dirty = new List<Graphic>(s_Dirty);
                s_Dirty.Clear();
                foreach (var g in dirty)
                    if (g != null && g.IsActive())
                        try { g.Rebuild(); } catch (Exception e) { Debug.LogException(e); }
                return true;
            });
        }

        // Builds the mesh now, as Unity's canvas update does.
        public virtual void Rebuild()
        {
            // The built mesh is thrown away when the helper is disposed. Unity's Rebuild takes a
            // CanvasUpdate stage and hands the mesh to the CanvasRenderer.
            using (var vh = new VertexHelper()) OnPopulateMesh(vh);
        }

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            var r = rectTransform != null ? rectTransform.rect : new Rect();
            Color32 c = color;
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, Vector4.zero);
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector4(0, 1));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector4(1, 1));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector4(1, 0));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        // The renderer's alpha (not color.a), set at once: nothing is drawn to fade.
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => m_Alpha = alpha;
        /// <summary>
        /// Only the target alpha is kept, and only when useAlpha is set; Unity tweens the
        /// renderer's whole color over the duration.
        /// </summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { if (useAlpha) m_Alpha = targetColor.a; }
    }

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable { get; set; } = true;
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

        Sprite m_Sprite;
        float m_FillAmount = 1;

        public Sprite sprite { get => m_Sprite; set { if (m_Sprite == value) return; m_Sprite = value; SetAllDirty(); } }
        /// <summary>
        /// A plain property here that stays null until set; Unity's getter falls back to sprite
        /// when no override is set.
        /// </summary>
        public Sprite overrideSprite { get; set; }
        public Type type { get; set; }
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public float fillAmount { get => m_FillAmount; set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); } }
        public bool fillClockwise { get; set; } = true;
        public int fillOrigin { get; set; }
        public bool preserveAspect { get; set; }
        public override Texture mainTexture => sprite != null ? sprite.texture : base.mainTexture;
    }

    public class Text : MaskableGraphic
    {
        static readonly Regex s_RichTags = new Regex("</?(b|i|size|color|material|quad)(=[^>]*)?>", RegexOptions.IgnoreCase);

        [SerializeField] protected string m_Text = string.Empty;

        public virtual string text
        {
            get => m_Text;
            set
            {
                value ??= string.Empty;
                if (m_Text == value) return;
                m_Text = value;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }
        /// <summary>
        /// These setters mark nothing dirty, so a new size leaves the mesh as it was; Unity's Text
        /// rebuilds vertices and layout when fontSize or lineSpacing changes.
        /// </summary>
        public int fontSize { get; set; } = 14;
        public float lineSpacing { get; set; } = 1;
        public bool supportRichText { get; set; } = true;
        public virtual float preferredWidth => TextGrid.Size(Shown(m_Text), fontSize, lineSpacing, 0).x;
        public virtual float preferredHeight => TextGrid.Size(Shown(m_Text), fontSize, lineSpacing, WrapWidth).y;

        float WrapWidth => rectTransform != null ? rectTransform.rect.width : 0;
        string Shown(string s) => supportRichText ? s_RichTags.Replace(s ?? "", "") : s ?? "";

        // One quad per visible (non-white-space) character, as Unity's text generator gives.
        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            toFill.Clear();
            Color32 c = color;
            float w = fontSize / 2f, h = fontSize * lineSpacing * TextGrid.Line;
            TextGrid.Layout(Shown(m_Text), fontSize, lineSpacing, WrapWidth, (ch, x, y) =>
            {
                if (char.IsWhiteSpace(ch)) return;
                int i = toFill.currentVertCount;
                toFill.AddVert(new Vector3(x, y), c, Vector4.zero);
                toFill.AddVert(new Vector3(x + w, y), c, Vector4.zero);
                toFill.AddVert(new Vector3(x + w, y - h), c, Vector4.zero);
                toFill.AddVert(new Vector3(x, y - h), c, Vector4.zero);
                toFill.AddTriangle(i, i + 1, i + 2);
                toFill.AddTriangle(i + 2, i + 3, i);
            });
        }
    }

    // The grid every stand-in text is laid out on (Text and TMP_Text).
    static class TextGrid
    {
        public const float Line = 1.15f;

        public static Vector2 Layout(string s, float fontSize, float lineSpacing, float wrapWidth, Action<char, float, float> each)
        {
            float w = fontSize / 2f, h = fontSize * lineSpacing * Line, x = 0, y = 0, widest = 0;
            int lines = string.IsNullOrEmpty(s) ? 0 : 1;
            foreach (var ch in s ?? "")
            {
                if (ch == '\n') { x = 0; y -= h; lines++; continue; }
                if (wrapWidth > 0 && x > 0 && x + w > wrapWidth) { x = 0; y -= h; lines++; }
                each?.Invoke(ch, x, y);
                x += w;
                widest = Math.Max(widest, x);
            }
            return new Vector2(widest, lines * h);
        }

        public static Vector2 Size(string s, float fontSize, float lineSpacing, float wrapWidth) => Layout(s, fontSize, lineSpacing, wrapWidth, null);
    }

    /// <summary>
    /// Holds its settings only; Unity's Shadow is a mesh effect that adds an offset copy of the
    /// graphic's vertices.
    /// </summary>
    public class Shadow : UIBehaviour
    {
        public Color effectColor { get; set; } = new Color(0, 0, 0, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1, -1);
        public bool useGraphicAlpha { get; set; } = true;
    }

    public class RectMask2D : UIBehaviour { }
}
