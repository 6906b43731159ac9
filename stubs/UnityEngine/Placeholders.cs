// Stand-in only (plays the part of Unity's scene/prefab deserialisation): while a scene or prefab is built by registered code,
// every component added gets its null serialized GameObject/Component fields filled with blank placeholder children, and
// Awake/OnEnable wait until the build ends. Prefab builds make assets (no lifecycle).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Placeholders
    {
        public const int MaxDepth = 3;
        internal sealed class Build
        {
            public bool asset;
            public readonly List<Component> added = new List<Component>();
            public readonly Dictionary<Component, int> depth = new Dictionary<Component, int>(ReferenceEqualityComparer.Instance);
        }
        static readonly List<Build> builds = new List<Build>();
        internal static Build Current => builds.Count > 0 ? builds[builds.Count - 1] : null;

        /// Fills the null serialized GameObject/Component fields of c (and, depth-limited, of the placeholders made).
        public static void Fill(Component c) => Run(false, () => { Fill(c, 0); return 0; });

        internal static T Run<T>(bool asset, Func<T> build)
        {
            var b = new Build { asset = asset };
            builds.Add(b);
            T result = default;
            try
            {
                try { result = build(); }
                catch (Exception e) { Debug.LogException(e); }
                for (int i = 0; i < b.added.Count; i++)
                    if (!b.added[i].destroyed) Fill(b.added[i], b.depth.TryGetValue(b.added[i], out var d) ? d : 0);
            }
            finally { builds.Remove(b); }
            foreach (var c in b.added) if (c is MonoBehaviour m) m.inBuild = false;
            if (!asset) foreach (var c in b.added) if (c is MonoBehaviour m) Engine.Sync(m);
            return result;
        }

        // A button or toggle placeholder carries its label children, as Unity's default controls do.
        static void Label(GameObject control)
        {
            new GameObject("Text", typeof(UI.Text)).transform.SetParent(control.transform, false);
            new GameObject("Text (TMP)", typeof(TMPro.TextMeshProUGUI)).transform.SetParent(control.transform, false);
        }

        // What Unity deserialises where scene data holds no value: empty strings, arrays and lists, and a blank asset.
        static object Blank(Type t)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            // Unity leaves an unassigned asset reference null. This stub instead gives such a
            // field a new instance, when its type is a non-abstract asset type with a
            // parameterless constructor.
            bool asset = typeof(Object).IsAssignableFrom(t) && !typeof(Component).IsAssignableFrom(t) && t != typeof(GameObject);
            return asset && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t) : null;
        }

        static void Fill(Component c, int depth)
        {
            if (depth >= MaxDepth || c.go == null) return;
            foreach (var f in Engine.Fields(c.GetType(), false))
            {
                var t = f.FieldType;
                if (f.GetValue(c) is null && Blank(t) is object blank) { f.SetValue(c, blank); continue; }
                bool isGo = t == typeof(GameObject);
                if (!isGo && (!typeof(Component).IsAssignableFrom(t) || t.IsAbstract || t.IsGenericTypeDefinition || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour))) continue;
                if (!(f.GetValue(c) is null)) continue;
                var g = new GameObject(f.Name, t == typeof(RectTransform) || c.transform is RectTransform || Engine.IsUi(t));
                g.transform.SetParent(c.transform, false);
                object v = isGo ? g : typeof(Transform).IsAssignableFrom(t) ? g.transform : g.AddComponent(t);
                if (typeof(UI.Button).IsAssignableFrom(t) || typeof(UI.Toggle).IsAssignableFrom(t)) Label(g);
                foreach (var k in g.comps) Current.depth[k] = depth + 1;
                f.SetValue(c, v);
            }
        }
    }
}
