// Stand-in for UnityEngine.Resources, TextAsset and ScriptableObject (Unity engine): prefabs are built once by code registered
// with RegisterPrefab (stand-in only) as assets; TextAssets are read from files under Resources.Root (<path>.txt|.json|.bytes);
// any other unregistered path gives a blank placeholder of the asked type (missing art).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();
        static readonly string[] textExtensions = { ".txt", ".json", ".bytes" };

        /// Stand-in only: the folder TextAssets are read from.
        public static string Root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// Stand-in only: the code that builds the prefab at path (run once, on first load; the result is an asset).
        public static void RegisterPrefab(string path, Func<GameObject> build)
        {
            prefabs[path] = build;
            foreach (var k in cache.Keys.Where(k => k.Item1 == path).ToList()) cache.Remove(k);
        }

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type systemTypeInstance)
        {
            var type = systemTypeInstance ?? typeof(Object);
            if (cache.TryGetValue((path, type), out var o) && o != null) return o;
            return cache[(path, type)] = Make(path, type);
        }

        static Object Make(string path, Type type)
        {
            var name = Path.GetFileName(path);
            bool anyType = type == typeof(Object), goType = anyType || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
            if (goType && prefabs.TryGetValue(path, out var build))
            {
                var prefab = type == typeof(GameObject) ? Placeholders.Run(true, build) : (GameObject)Load(path, typeof(GameObject));
                return type == typeof(GameObject) || anyType || prefab == null ? prefab : prefab.GetComponent(type);
            }
            if (anyType || type == typeof(TextAsset))
            {
                var file = textExtensions.Select(e => Path.Combine(Root ?? "", path + e)).FirstOrDefault(File.Exists);
                if (file != null) return new TextAsset(File.ReadAllBytes(file)) { name = name };
                if (!anyType) return null;
            }
            if (anyType && path.StartsWith("Images/")) return Make(path, typeof(Sprite)); // missing art: what the image folders hold
            if (anyType || type == typeof(GameObject)) return Placeholders.Run(true, () => new GameObject(name));
            if (typeof(Component).IsAssignableFrom(type)) return type.IsAbstract ? null : Placeholders.Run(true, () => new GameObject(name).AddComponent(type));
            if (typeof(ScriptableObject).IsAssignableFrom(type)) { var so = ScriptableObject.CreateInstance(type); so.name = name; return so; }
            if (type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null) return null;
            var a = (Object)Activator.CreateInstance(type);
            a.name = name;
            return a;
        }

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var l = new List<Object>();
            var prefix = path.Length == 0 ? "" : path.TrimEnd('/') + "/";
            foreach (var p in prefabs.Keys.Where(k => k == path || k.StartsWith(prefix)).OrderBy(k => k, StringComparer.Ordinal))
                if (Load(p, systemTypeInstance) is Object o && o != null && systemTypeInstance.IsInstanceOfType(o)) l.Add(o);
            var dir = Path.Combine(Root ?? "", path);
            if ((systemTypeInstance == typeof(Object) || systemTypeInstance == typeof(TextAsset)) && Directory.Exists(dir))
                foreach (var f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Where(f => textExtensions.Contains(Path.GetExtension(f))).OrderBy(f => f, StringComparer.Ordinal))
                {
                    var rel = Path.GetRelativePath(Root, f).Replace('\\', '/');
                    l.Add(Load(rel.Substring(0, rel.Length - Path.GetExtension(f).Length), typeof(TextAsset)));
                }
            return l.ToArray();
        }

        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var r = new ResourceRequest();
            FrameLoop.Post(() => { r.asset = Load(path, type); r.Complete(); });
            return r;
        }

        /// <summary>
        /// Completes at once and frees nothing in this stub, and UnloadAsset below is empty, unlike
        /// Unity, which releases assets that nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
        public static void UnloadAsset(Object assetToUnload) { }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { data = bytes; }
        public string text => new StreamReader(new MemoryStream(data), Encoding.UTF8, true).ReadToEnd();
        public byte[] bytes => data;
        public long dataSize => data.Length;
        public override string ToString() => text;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var o = (ScriptableObject)Activator.CreateInstance(type, true);
            Engine.Send(o, "Awake");
            Engine.Send(o, "OnEnable");
            return o;
        }
        public void SetDirty() { }
    }
}
