// Stand-in only (the Unity player's internals): MonoBehaviour messages found by name (any access level, base classes
// included, cached per type) and called in Unity's order; the live list, destroy queue, Invoke timers and coroutine stepping.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<Transform> roots = new List<Transform>();
        internal static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, double at)> destroys = new List<(Object, double)>();
        static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly Dictionary<(Type, bool), FieldInfo[]> fields = new Dictionary<(Type, bool), FieldInfo[]>();

        sealed class Invocation { public MonoBehaviour target; public string name; public double at; public float repeat; }

        static bool IsBase(Type c) => c == null || c == typeof(MonoBehaviour) || c == typeof(Behaviour) || c == typeof(Component) || c == typeof(ScriptableObject) || c == typeof(Object) || c == typeof(object);

        /// UI components (UIBehaviour and below) live on RectTransforms, as Unity's UI requires.
        internal static bool IsUi(Type t)
        {
            for (var c = t; c != null; c = c.BaseType) if (c.FullName == "UnityEngine.EventSystems.UIBehaviour") return true;
            return false;
        }

        internal static MethodInfo Method(Type t, string name, int argc)
        {
            lock (methods)
            {
                if (methods.TryGetValue((t, name, argc), out var m)) return m;
                for (var c = t; m == null && !IsBase(c); c = c.BaseType)
                    foreach (var x in c.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (x.Name != name || x.IsGenericMethodDefinition) continue;
                        var n = x.GetParameters().Length;
                        if (n == argc) { m = x; break; }
                        if (n == 0) m = x;
                    }
                return methods[(t, name, argc)] = m;
            }
        }

        /// Serialized fields, walking base classes up to the engine's own: the game's public or [SerializeField] fields;
        /// in stand-in classes only [SerializeField] ones, or (forCopy) all; never readonly or [NonSerialized] ones.
        internal static FieldInfo[] Fields(Type t, bool forCopy)
        {
            lock (fields)
            {
                if (fields.TryGetValue((t, forCopy), out var r)) return r;
                var l = new List<FieldInfo>();
                for (var c = t; !IsBase(c); c = c.BaseType)
                    foreach (var f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsNotSerialized || f.IsInitOnly) continue;
                        bool stub = c.Assembly == typeof(Engine).Assembly, marked = f.IsDefined(typeof(SerializeField), true);
                        if (stub ? forCopy || marked : f.IsPublic || marked) l.Add(f);
                    }
                return fields[(t, forCopy)] = l.ToArray();
            }
        }

        internal static object Send(Object target, string name, object[] args = null, bool runEnumerator = true)
        {
            var m = Method(target.GetType(), name, args?.Length ?? 0);
            if (m == null) return null;
            if (System.Threading.SynchronizationContext.Current != FrameLoop.Context) FrameLoop.Install();
            try
            {
                var r = m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : args, null);
                // Any message whose method returns an IEnumerator is started as a coroutine here.
                // That includes Update and LateUpdate, which Unity refuses to run as coroutines.
                if (runEnumerator && r is IEnumerator e && target is MonoBehaviour b) b.StartCoroutine(e);
                return r;
            }
            catch (Exception e) { Debug.LogException(e, target); return null; }
        }

        internal static bool SendToAll(GameObject g, string name, object value, bool onlyAwoken = false)
        {
            bool found = false;
            foreach (var c in g.comps.ToArray())
                if (c is MonoBehaviour b && !b.destroyed && (!onlyAwoken || b.awoken) && Method(b.GetType(), name, value == null ? 0 : 1) != null)
                {
                    found = true;
                    Send(b, name, value == null ? null : new[] { value });
                }
            return found;
        }

        internal static void Broadcast(string name, params object[] args)
        {
            foreach (var b in live.ToArray()) if (!b.destroyed) Send(b, name, args);
        }

        internal static void Sync(MonoBehaviour b)
        {
            var g = b.go;
            if (b.destroyed || b.inBuild || g == null || g.isAsset) return;
            if (!b.awoken)
            {
                if (!g.activeInHierarchy) return;
                b.awoken = true;
                live.Add(b);
                Send(b, "Awake");
                if (b.destroyed) return;
            }
            bool active = g.activeInHierarchy, want = active && b.enabledField;
            if (want == b.enabledSent) return;
            b.enabledSent = want;
            if (!active) StopCoroutines(b, null);
            Send(b, want ? "OnEnable" : "OnDisable");
        }

        internal static void SyncTree(GameObject g)
        {
            if (g.isAsset || g.destroyed) return;
            foreach (var c in g.comps.ToArray()) if (c is MonoBehaviour b) Sync(b);
            foreach (var t in g.transform.children.ToArray()) SyncTree(t.go);
        }

        internal static List<GameObject> Tree(GameObject g)
        {
            var l = new List<GameObject> { g };
            for (int i = 0; i < l.Count; i++) foreach (var t in l[i].transform.children) l.Add(t.go);
            return l;
        }

        internal static List<GameObject> AllLiveObjects(bool inactive)
        {
            var l = new List<GameObject>();
            foreach (var r in roots.ToArray()) if (inactive || r.go.activeSelfField) Walk(r.go, l, inactive);
            return l;
        }
        static void Walk(GameObject g, List<GameObject> l, bool inactive)
        {
            l.Add(g);
            foreach (var t in g.transform.children) if (inactive || t.go.activeSelfField) Walk(t.go, l, inactive);
        }
        internal static List<T> AllLive<T>(bool inactive)
        {
            var l = new List<T>();
            foreach (var g in AllLiveObjects(inactive))
            {
                if (g is T x) l.Add(x);
                foreach (var c in g.comps) if (c is T t) l.Add(t);
            }
            return l;
        }

        // ---- per frame
        internal static void RunStarts()
        {
            foreach (var b in live.ToArray())
                if (b.enabledSent && !b.started && !b.destroyed) { b.started = true; Send(b, "Start"); }
        }

        internal static void RunMessage(string name)
        {
            foreach (var b in live.ToArray())
                if (b.enabledSent && b.started && !b.destroyed) Send(b, name);
        }

        internal static void ScheduleDestroy(Object o, float t) => destroys.Add((o, Time.now + t));

        internal static void RunDestroys()
        {
            for (int guard = 0; guard < 10; guard++)
            {
                var due = destroys.FindAll(d => d.at <= Time.now);
                if (due.Count == 0) return;
                destroys.RemoveAll(d => d.at <= Time.now);
                foreach (var d in due) DestroyNow(d.obj);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o is null || o.destroyed) return;
            switch (o)
            {
                case GameObject g:
                    var all = Tree(g);
                    foreach (var x in all)
                        foreach (var c in x.comps.ToArray())
                            if (c is MonoBehaviour b && b.enabledSent && !b.destroyed) { b.enabledSent = false; Send(b, "OnDisable"); }
                    foreach (var x in all) foreach (var c in x.comps.ToArray()) Kill(c);
                    g.transform.Attach(null);
                    if (!g.isAsset) roots.Remove(g.transform);
                    foreach (var x in all) x.destroyed = true;
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    if (c is MonoBehaviour m && m.enabledSent) { m.enabledSent = false; Send(m, "OnDisable"); }
                    Kill(c);
                    c.go?.comps.Remove(c);
                    break;
                default:
                    o.destroyed = true;
                    break;
            }
        }

        static void Kill(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour b)
            {
                StopCoroutines(b, null);
                invokes.RemoveAll(i => i.target == b);
                if (b.awoken) { live.Remove(b); Send(b, "OnDestroy"); }
            }
            c.destroyed = true;
        }

        // ---- Invoke
        internal static void AddInvoke(MonoBehaviour b, string name, float time, float repeat) =>
            invokes.Add(new Invocation { target = b, name = name, at = Time.now + time, repeat = repeat });
        internal static void CancelInvoke(MonoBehaviour b, string name) => invokes.RemoveAll(i => i.target == (object)b && (name == null || i.name == name));
        internal static bool IsInvoking(MonoBehaviour b, string name) => invokes.Exists(i => i.target == (object)b && (name == null || i.name == name));

        internal static void RunInvokes()
        {
            foreach (var i in invokes.ToArray())
            {
                if (!invokes.Contains(i) || i.at > Time.now) continue;
                if (i.repeat > 0) i.at += i.repeat; else invokes.Remove(i);
                if (i.target.destroyed) continue;
                if (Method(i.target.GetType(), i.name, 0) == null) Debug.LogError($"Trying to Invoke method: {i.target.GetType().Name}.{i.name} couldn't be called.");
                else Send(i.target, i.name);
            }
        }

        // ---- coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour b, IEnumerator routine)
        {
            if (routine == null) { Debug.LogError("Coroutine couldn't be started: the routine is null."); return null; }
            if (!b.go.activeInHierarchy) { Debug.LogError($"Coroutine couldn't be started because the the game object '{b.name}' is inactive!"); return null; }
            var co = new Coroutine(b, routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour b, IEnumerator routine)
        {
            foreach (var co in coroutines) if (co.owner == (object)b && (routine == null || co.routine == routine)) co.done = true;
        }

        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                if (co.stack.Count == 0) { co.done = true; return; }
                var e = co.stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex, co.owner); co.done = true; return; }
                if (co.done) return;
                if (!more) { co.stack.Pop(); continue; }
                var y = e.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.wait = y;
                co.waitFrame = Time.frameCount;
                co.resumeAt = y is WaitForSeconds w ? Time.now + w.seconds : 0;
                return;
            }
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            if (co.wait is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || Time.frameCount <= co.waitFrame) return false;
            switch (co.wait)
            {
                case WaitForSeconds _: return Time.now >= co.resumeAt;
                case CustomYieldInstruction c: return !c.keepWaiting;
                case AsyncOperation a: return a.isDone;
                case Coroutine o: return o.done;
                // WaitForFixedUpdate lands here. It resumes on the next frame's coroutine pass
                // after Update, whereas Unity resumes it right after the next physics step's
                // FixedUpdate calls.
                default: return true;
            }
        }

        internal static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner.destroyed || !co.owner.go.activeInHierarchy) { co.done = true; continue; }
                bool ready;
                try { ready = Ready(co, endOfFrame); }
                catch (Exception e) { Debug.LogException(e, co.owner); co.done = true; continue; }
                if (ready) Advance(co);
            }
            coroutines.RemoveAll(c => c.done);
        }
    }
}
