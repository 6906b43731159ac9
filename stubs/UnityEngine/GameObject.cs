// Stand-in for UnityEngine.GameObject (Unity engine): the real component/hierarchy object model (AddComponent with
// RequireComponent; UI components get a RectTransform; GetComponent(s)(InChildren/InParent), SetActive with the lifecycle,
// Find by name or "a/b/c" path among active objects, tags, SendMessage/BroadcastMessage).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        [ThreadStatic] internal static GameObject constructing;
        internal readonly List<Component> comps = new List<Component>();
        internal bool activeSelfField = true, isAsset;
        internal SceneData sceneData;
        string goName;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0)
        {
            foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }
        internal GameObject(string name, bool rect)
        {
            goName = name;
            isAsset = Placeholders.Current?.asset ?? false;
            sceneData = SceneManager.CreationScene;
            var t = rect ? new RectTransform() : new Transform();
            t.go = this;
            comps.Add(t);
            if (!isAsset) Engine.roots.Add(t);
        }

        internal override string GetName() => goName;
        internal override void SetName(string v) => goName = v;
        public Transform transform => (Transform)comps[0];
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is stored as the tag here, with no check against the defined tags, whereas
        /// Unity throws for a tag that is not defined.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is stored, whereas Unity accepts only layers 0 to 31 and reports an error for
        /// others.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public Scene scene => new Scene(transform.root.gameObject.sceneData);
        public bool activeSelf => activeSelfField;
        public bool activeInHierarchy => activeSelfField && (transform.parentT == null || transform.parentT.gameObject.activeInHierarchy);
        /// <summary>
        /// This is a plain string comparison, so an undefined tag just gives false, whereas Unity
        /// also logs that the tag is not defined.
        /// </summary>
        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value)
        {
            if (activeSelfField == value) return;
            bool was = activeInHierarchy;
            activeSelfField = value;
            if (was != activeInHierarchy) Engine.SyncTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            if (t == null || !typeof(Component).IsAssignableFrom(t) || t.IsAbstract) { Debug.LogError($"AddComponent: '{t}' is not a component type that can be added."); return null; }
            if (t == typeof(RectTransform)) return EnsureRect();
            if (typeof(Transform).IsAssignableFrom(t)) return null;
            if (t.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(t) != null) { Debug.LogWarning($"Can't add '{t.Name}' to {name}: it disallows multiple components."); return null; }
            if (Engine.IsUi(t)) EnsureRect();
            foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                {
                    if (rt == typeof(RectTransform)) EnsureRect();
                    else if (rt != null && !rt.IsAbstract && !typeof(Transform).IsAssignableFrom(rt) && GetComponent(rt) == null) AddComponent(rt);
                }
            var c = AddComponentRaw(t, 0);
            c.OnAdded();
            if (c is MonoBehaviour m) Engine.Sync(m);
            return c;
        }

        internal Component AddComponentRaw(Type t, int fillDepth)
        {
            constructing = this;
            Component c;
            try { c = (Component)Activator.CreateInstance(t, true); }
            finally { constructing = null; }
            c.go = this;
            comps.Add(c);
            var b = Placeholders.Current;
            if (b != null)
            {
                if (c is MonoBehaviour m) m.inBuild = true;
                b.added.Add(c);
                b.depth[c] = fillDepth;
            }
            return c;
        }

        internal RectTransform EnsureRect()
        {
            if (comps[0] is RectTransform have) return have;
            var old = (Transform)comps[0];
            var r = new RectTransform { go = this };
            r.parentT = old.parentT;
            var sib = old.Siblings;
            if (sib != null) sib[sib.IndexOf(old)] = r;
            r.children.AddRange(old.children);
            foreach (var c in r.children) c.parentT = r;
            comps[0] = r;
            r.localRot = old.localRot; r.localScl = old.localScl; r.LocalPos = old.LocalPos;
            old.destroyed = true;
            return r;
        }

        public T GetComponent<T>() { foreach (var c in comps) if (c is T t) return t; return default; }
        public Component GetComponent(Type type) { foreach (var c in comps) if (type.IsInstanceOfType(c)) return c; return null; }
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
        public T[] GetComponents<T>() { var l = new List<T>(); foreach (var c in comps) if (c is T t) l.Add(t); return l.ToArray(); }
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
        public Component[] GetComponents(Type type) => Array.FindAll(GetComponents<Component>(), type.IsInstanceOfType);
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) { var l = new List<T>(); Down(l, includeInactive, true); return l.Count > 0 ? l[0] : default; }
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => Array.Find(GetComponentsInChildren<Component>(includeInactive), type.IsInstanceOfType);
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); Down(l, includeInactive, false); return l.ToArray(); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); Down(results, includeInactive, false); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => Array.FindAll(GetComponentsInChildren<Component>(includeInactive), type.IsInstanceOfType);
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) { var a = Up<T>(includeInactive, true); return a.Count > 0 ? a[0] : default; }
        public Component GetComponentInParent(Type type) => Array.Find(GetComponentsInParent<Component>(), type.IsInstanceOfType);
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) => Up<T>(includeInactive, false).ToArray();

        internal void Down<T>(List<T> into, bool inactive, bool one)
        {
            if (inactive || activeInHierarchy) Collect(this, into, inactive, one);
        }
        static bool Collect<T>(GameObject g, List<T> into, bool inactive, bool one)
        {
            if (!inactive && !g.activeSelfField) return false;
            foreach (var c in g.comps) if (c is T t) { into.Add(t); if (one) return true; }
            foreach (var ch in g.transform.children) if (Collect(ch.gameObject, into, inactive, one)) return true;
            return false;
        }
        List<T> Up<T>(bool inactive, bool one)
        {
            var l = new List<T>();
            for (var t = transform; t != null; t = t.parentT)
            {
                if (!inactive && !t.gameObject.activeInHierarchy) continue;
                foreach (var c in t.gameObject.comps) if (c is T x) { l.Add(x); if (one) return l; }
            }
            return l;
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (!Engine.SendToAll(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool any = false;
            foreach (var g in Engine.Tree(this)) any |= Engine.SendToAll(g, methodName, value);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError($"BroadcastMessage {methodName} has no receiver!");
        }

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            var parts = name.Split(new[] { '/' }, 2);
            if (name.StartsWith("/")) parts = name.Substring(1).Split(new[] { '/' }, 2);
            foreach (var g in Engine.AllLiveObjects(false))
            {
                if (g.name != parts[0] || (name.StartsWith("/") && g.transform.parentT != null)) continue;
                if (parts.Length == 1) return g;
                var t = g.transform.Find(parts[1]);
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        public static GameObject FindGameObjectWithTag(string tag) { var a = FindGameObjectsWithTag(tag); return a.Length > 0 ? a[0] : null; }
        /// <summary>
        /// A tag that was never defined gives an empty array here, whereas Unity throws a
        /// UnityException, and FindWithTag and FindGameObjectWithTag inherit this through this
        /// method.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.AllLiveObjects(false).FindAll(g => g.tag == tag).ToArray();
    }
}
