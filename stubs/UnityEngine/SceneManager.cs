// Stand-in for UnityEngine.SceneManagement (Unity engine): scenes are built by code registered with RegisterScene (stand-in
// only); LoadScene/LoadSceneAsync load at the next frame: the old scene's roots (not DontDestroyOnLoad ones) are destroyed,
// the build runs under Placeholders, the scene becomes active, sceneLoaded is raised and the operation completes.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Each Scene wraps one SceneData record and compares by that reference, so a default Scene is
    /// invalid. Load requests wait in a queue that Step drains from the front, stopping at the
    /// first one whose activation is held back.
    /// </summary>
    public enum LoadSceneMode { Single, Additive }

    internal sealed class SceneData
    {
        public string name;
        public int buildIndex = -1, handle;
        public bool isLoaded;
    }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly SceneData d;
        internal Scene(SceneData d) { this.d = d; }
        public string name => d?.name;
        public int buildIndex => d?.buildIndex ?? -1;
        public bool isLoaded => d != null && d.isLoaded;
        public int handle => d?.handle ?? 0;
        /// <summary>
        /// This path is built from the name under a fixed Assets/Scenes folder, while Unity gives
        /// the scene's real asset path.
        /// </summary>
        public string path => d == null ? null : "Assets/Scenes/" + d.name + ".unity";
        public int rootCount => GetRootGameObjects().Length;
        public bool IsValid() => d != null;
        public GameObject[] GetRootGameObjects()
        {
            var s = d;
            return Engine.roots.Where(t => t.gameObject.sceneData == s && s != null).Select(t => t.gameObject).ToArray();
        }
        public static bool operator ==(Scene a, Scene b) => a.d == b.d;
        public static bool operator !=(Scene a, Scene b) => a.d != b.d;
        public bool Equals(Scene o) => d == o.d;
        public override bool Equals(object o) => o is Scene s && d == s.d;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<string> order = new List<string>();
        static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> pending = new List<(string, LoadSceneMode, AsyncOperation)>();
        internal static readonly SceneData ddol = new SceneData { name = "DontDestroyOnLoad", isLoaded = true, handle = -1 };
        static SceneData active = new SceneData { name = "", isLoaded = true, handle = 1 };
        static readonly List<SceneData> loaded = new List<SceneData> { active };
        static SceneData creating;
        static int handles = 1;
        internal static SceneData CreationScene => creating ?? active;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        /// Stand-in only: the code that builds the scene called name (its root objects and their components).
        public static void RegisterScene(string name, Action build)
        {
            builders[name] = build;
            if (!order.Contains(name)) order.Add(name);
        }

        internal static void Reset()
        {
            pending.Clear();
            loaded.Clear();
            loaded.Add(active = new SceneData { name = "", isLoaded = true, handle = ++handles });
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
        }

        public static int sceneCount => loaded.Count;
        public static Scene GetActiveScene() => new Scene(active);
        public static Scene GetSceneAt(int index) => new Scene(loaded[index]);
        public static Scene GetSceneByName(string name) => new Scene(loaded.LastOrDefault(s => s.name == name));
        public static bool SetActiveScene(Scene scene)
        {
            if (scene.d == null || !scene.d.isLoaded) return false;
            var old = active;
            active = scene.d;
            if (old != active) activeSceneChanged?.Invoke(new Scene(old), scene);
            return true;
        }

        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName, mode);
        public static void LoadScene(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) =>
            LoadSceneAsync(sceneBuildIndex >= 0 && sceneBuildIndex < order.Count ? order[sceneBuildIndex] : "#" + sceneBuildIndex);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            pending.Add((sceneName, mode, op));
            return op;
        }
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var op = new AsyncOperation();
            // Unloads at once and returns an operation that is already complete, while Unity
            // unloads over later frames.
            if (scene.d != null && scene.d.isLoaded) Unload(scene.d);
            op.Complete();
            return op;
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

        internal static void Step()
        {
            for (int n = pending.Count; n > 0 && pending.Count > 0; n--)
            {
                var p = pending[0];
                if (!p.op.allowSceneActivation) { p.op.progress = 0.9f; return; }
                pending.RemoveAt(0);
                Load(p.name, p.mode, p.op);
            }
        }

        static void Load(string name, LoadSceneMode mode, AsyncOperation op)
        {
            // Unity logs an error and loads nothing for a scene that is not in the build, but this
            // stub unloads the old scenes anyway and then goes on with an empty scene of that
            // name.
            if (mode == LoadSceneMode.Single) foreach (var s in loaded.ToArray()) Unload(s);
            var sd = new SceneData { name = name, buildIndex = order.IndexOf(name), handle = ++handles };
            loaded.Add(sd);
            if (!builders.TryGetValue(name, out var build))
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            var old = active;
            if (mode == LoadSceneMode.Single || loaded.Count == 1) active = sd;
            creating = sd;
            try { Placeholders.Run(false, () => { build?.Invoke(); return 0; }); }
            finally { creating = null; }
            sd.isLoaded = true;
            Time.levelLoaded = Time.now;
            try
            {
                if (old != active) activeSceneChanged?.Invoke(new Scene(old), new Scene(active));
                sceneLoaded?.Invoke(new Scene(sd), mode);
            }
            catch (Exception e) { Debug.LogException(e); }
            op.Complete();
        }

        static void Unload(SceneData s)
        {
            foreach (var t in Engine.roots.ToArray()) if (t.gameObject.sceneData == s) Engine.DestroyNow(t.gameObject);
            s.isLoaded = false;
            loaded.Remove(s);
            try { sceneUnloaded?.Invoke(new Scene(s)); } catch (Exception e) { Debug.LogException(e); }
        }
    }
}
