// Stand-in for UnityEngine.Object (Unity engine): identity, "== null after Destroy", Instantiate as a deep clone of a GameObject
// hierarchy (fields copied, references into the cloned hierarchy remapped; of a UnityEvent only its persistent calls), Destroy at
// the end of the frame, Find of live objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        int id = Interlocked.Increment(ref lastId);
        internal bool destroyed;
        string nameField = "";

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => nameField;
        internal virtual void SetName(string v) => nameField = v;
        public int GetInstanceID() => id;
        public override int GetHashCode() => id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && this == null;
        public override string ToString() => $"{name} ({GetType().FullName})";

        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

        public static void Destroy(Object obj) => Destroy(obj, 0);
        public static void Destroy(Object obj, float t) { if (!(obj is null)) Engine.ScheduleDestroy(obj, t); }
        /// <summary>
        /// The allowDestroyingAssets flag is ignored in this stub, so assets are destroyed like
        /// scene objects, while Unity refuses to destroy an asset unless that flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) => Engine.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.sceneData = SceneManager.ddol;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.AllLive<T>(false).ToArray();
        public static Object FindObjectOfType(Type t) { var a = FindObjectsOfType(t); return a.Length > 0 ? a[0] : null; }
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object { var l = Engine.AllLive<T>(includeInactive); return l.Count > 0 ? l[0] : null; }
        public static Object[] FindObjectsOfType(Type t) => Engine.AllLive<Object>(false).FindAll(t.IsInstanceOfType).ToArray();

        public static Object Instantiate(Object original) => Clone(original, null, false, false, default, default);
        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false, false, default, default);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Clone(original, parent, instantiateInWorldSpace, false, default, default);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, false, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Clone(original, parent, false, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

        static Object Clone(Object original, Transform parent, bool worldStays, bool setPose, Vector3 pos, Quaternion rot)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                // A shallow field copy in this stub: reference-typed fields of the clone share
                // their objects with the original, while Unity gives the copy its own serialized
                // data.
                var copy = (Object)original.MemberwiseClone();
                copy.id = Interlocked.Increment(ref lastId);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var root = CloneTree(src, map, null);
            foreach (var kv in map)
                if (kv.Key is Component c && !(c is Transform)) CopyFields(c, (Component)kv.Value, map);
            root.name = src.name + "(Clone)";
            var t = root.transform;
            if (setPose) { t.SetParent(parent, false); t.position = pos; t.rotation = rot; }
            else if (parent != null && !worldStays) t.SetParent(parent, false);
            else { t.rotation = src.transform.rotation; t.position = src.transform.position; t.SetParent(parent, true); }
            if (Placeholders.Current == null) Engine.SyncTree(root);
            return original is Component oc ? map[oc] : root;
        }

        static GameObject CloneTree(GameObject s, Dictionary<Object, Object> map, Transform parent)
        {
            var g = new GameObject(s.name, s.transform is RectTransform);
            g.activeSelfField = s.activeSelfField; g.tag = s.tag; g.layer = s.layer;
            map[s] = g; map[s.transform] = g.transform;
            g.transform.CopyLocal(s.transform);
            if (parent != null) g.transform.Attach(parent);
            foreach (var c in s.comps)
            {
                if (c is Transform) continue;
                var n = g.AddComponentRaw(c.GetType(), Placeholders.MaxDepth);
                if (c is Behaviour b) ((Behaviour)n).enabledField = b.enabledField;
                map[c] = n;
            }
            foreach (var ch in s.transform.children) CloneTree(ch.gameObject, map, g.transform);
            return g;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            foreach (var f in Engine.Fields(from.GetType(), true))
                if (!typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case UnityEventBase e:
                    var copy = (UnityEventBase)Activator.CreateInstance(e.GetType(), true);
                    foreach (var (target, method) in e.persistent) copy.persistent.Add(((Object)CopyValue(target, map), method));
                    return copy;
                case Array a:
                    var r = (Array)a.Clone();
                    // Only arrays of Object elements are remapped element by element; arrays of
                    // [Serializable] class instances keep sharing their elements with the
                    // original, whereas Unity's copy gives the clone its own elements.
                    if (typeof(Object).IsAssignableFrom(a.GetType().GetElementType()))
                        for (int i = 0; i < r.Length; i++) r.SetValue(CopyValue(a.GetValue(i), map), i);
                    return r;
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var n = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in l) n.Add(CopyValue(x, map));
                    return n;
                case object x when x.GetType().IsClass && x.GetType().IsDefined(typeof(SerializableAttribute), false) && x.GetType().Assembly != typeof(object).Assembly:
                    // a [Serializable] class is held by value, its object references pointing into the copy
                    var c = Activator.CreateInstance(x.GetType(), true);
                    foreach (var f in x.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) f.SetValue(c, CopyValue(f.GetValue(x), map));
                    return c;
                default: return v;
            }
        }
    }
}
