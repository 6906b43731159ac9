// Stand-in for UnityEngine's Application, Debug, Random, Screen, SystemInfo, Handheld and PlayerPrefs (Unity engine), as on a
// phone without plug-ins: paths in temp folders (persistentDataPath settable), logs to the console, PlayerPrefs in a JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish,
        French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian,
        Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian,
        Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }
    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = 3 }
    public enum DeviceType { Unknown, Handheld, Console, Desktop }
    public enum FullScreenMovieControlMode { Full, Minimal, CancelOnInput, Hidden }
    public enum FullScreenMovieScalingMode { None, AspectFit, AspectFill, Fill }

    public static class Application
    {
        static string persistent, cache;
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event Action quitting;

        public static string persistentDataPath
        {
            // Unlike Unity's read-only path, this one is a new temp folder made on first read and
            // can be set; setting it also creates the folder, and PlayerPrefs then reads its file
            // from the new folder.
            get => persistent ??= Directory.CreateTempSubdirectory("pagamo-data-").FullName;
            set { Directory.CreateDirectory(value); persistent = value; }
        }
        public static string temporaryCachePath => cache ??= Directory.CreateTempSubdirectory("pagamo-cache-").FullName;
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isFocused { get; private set; } = true;
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
        public static string version { get; set; } = "1.0.0";
        public static string identifier { get; set; } = "com.pagamo.standin";
        public static string productName { get; set; } = "PaGamO";
        public static string companyName { get; set; } = "PaGamO";
        public static string unityVersion => "2019.4.40f1";
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        /// Stand-in only: the last url given to OpenURL, and whether Quit was called.
        public static string LastOpenedUrl { get; private set; }
        public static bool HasQuit { get; private set; }

        /// <summary>
        /// Records and logs the url but opens nothing, where Unity hands it to the system.
        /// </summary>
        public static void OpenURL(string url) { LastOpenedUrl = url; Debug.Log("[Application] OpenURL " + url); }
        public static void Quit() => Quit(0);
        /// <summary>
        /// Only marks HasQuit, sends OnApplicationQuit and raises quitting, and only the first
        /// time; the process keeps running, unlike Unity on a phone, where Quit ends the app.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (HasQuit) return;
            HasQuit = true;
            Engine.Broadcast("OnApplicationQuit");
            try { quitting?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
        }
        /// Stand-in only: the app goes to the background (paused) or comes back, as OnApplicationFocus/OnApplicationPause say.
        public static void SetPaused(bool paused)
        {
            isFocused = !paused;
            Engine.Broadcast("OnApplicationFocus", !paused);
            Engine.Broadcast("OnApplicationPause", paused);
        }
        internal static void Raise(string condition, string stack, LogType type)
        {
            try { logMessageReceived?.Invoke(condition, stack, type); } catch { }
        }
    }

    public static class Debug
    {
        public static bool isDebugBuild => true;
        static void Write(LogType type, object message, string stack = "")
        {
            var text = message?.ToString() ?? "Null";
            Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
            Application.Raise(text, stack, type);
        }
        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogFormat(Object context, string format, params object[] args) => LogFormat(format, args);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => Write(LogType.Exception, exception, exception?.StackTrace);
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
        public static void Assert(bool condition, object message, Object context) => Assert(condition, message);
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0, bool depthTest = true) { }
        public static void Break() { }
    }

    public static class Random
    {
        static System.Random r = new System.Random();
        public static void InitState(int seed) => r = new System.Random(seed);
        public static float value => (float)r.NextDouble();
        /// <summary>
        /// Never returns maxInclusive, since NextDouble stays below 1, though Unity's float Range
        /// may return it.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)r.NextDouble() * (maxInclusive - minInclusive);
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : r.Next(minInclusive, maxExclusive);
        public static Vector2 insideUnitCircle { get { var a = value * Mathf.PI * 2; var d = Mathf.Sqrt(value); return new Vector2(Mathf.Cos(a) * d, Mathf.Sin(a) * d); } }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static float dpi { get; set; } = 420;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static bool fullScreen { get; set; } = true;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static Rect safeArea => new Rect(0, 0, width, height);
    }

    public static class SleepTimeout { public const int NeverSleep = -1, SystemSetting = -2; }

    public static class SystemInfo
    {
        /// <summary>
        /// A new id on each run, whereas Unity's stays the same for the device across runs.
        /// </summary>
        public static string deviceUniqueIdentifier { get; } = Guid.NewGuid().ToString("N");
        public static string deviceModel => "Stand-in Phone";
        public static string deviceName => "stand-in";
        public static DeviceType deviceType => DeviceType.Handheld;
        public static string operatingSystem => "Android OS 10 / API-29";
        public static int systemMemorySize => 4096;
        public static int processorCount => Environment.ProcessorCount;
        public static string graphicsDeviceName => "none";
    }

    public static class Handheld
    {
        /// Stand-in only: the path of the last movie played.
        public static string LastMoviePath { get; private set; }
        /// <summary>
        /// Plays nothing: it records and logs the path and returns true at once.
        /// </summary>
        public static bool PlayFullScreenMovie(string path, Color bgColor = default, FullScreenMovieControlMode controlMode = FullScreenMovieControlMode.Full, FullScreenMovieScalingMode scalingMode = FullScreenMovieScalingMode.AspectFit)
        {
            LastMoviePath = path;
            Debug.Log("[Handheld] PlayFullScreenMovie " + path);
            return true;
        }
        /// <summary>
        /// Does nothing, where Unity vibrates the phone.
        /// </summary>
        public static void Vibrate() { }
    }

    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
            public void Remove(string k) { ints.Remove(k); floats.Remove(k); strings.Remove(k); }
        }
        static readonly object gate = new object();
        static Store store;
        static string file;

        static T Use<T>(Func<Store, T> f, bool write = false)
        {
            lock (gate)
            {
                // Unlike Unity's platform store, prefs live in PlayerPrefs.json under
                // persistentDataPath; the file is read again when that path changes, and every set
                // or delete writes the whole file at once, so Save adds nothing.
                var path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (store == null || file != path)
                {
                    file = path;
                    store = File.Exists(path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(path)) ?? new Store() : new Store();
                }
                var r = f(store);
                if (write) File.WriteAllText(file, JsonSerializer.Serialize(store));
                return r;
            }
        }
        public static void SetInt(string key, int value) => Use(s => { s.Remove(key); s.ints[key] = value; return 0; }, true);
        public static void SetFloat(string key, float value) => Use(s => { s.Remove(key); s.floats[key] = value; return 0; }, true);
        public static void SetString(string key, string value) => Use(s => { s.Remove(key); s.strings[key] = value ?? ""; return 0; }, true);
        public static int GetInt(string key, int defaultValue = 0) => Use(s => s.ints.TryGetValue(key, out var v) ? v : defaultValue);
        public static float GetFloat(string key, float defaultValue = 0) => Use(s => s.floats.TryGetValue(key, out var v) ? v : defaultValue);
        public static string GetString(string key, string defaultValue = "") => Use(s => s.strings.TryGetValue(key, out var v) ? v : defaultValue);
        public static bool HasKey(string key) => Use(s => s.ints.ContainsKey(key) || s.floats.ContainsKey(key) || s.strings.ContainsKey(key));
        public static void DeleteKey(string key) => Use(s => { s.Remove(key); return 0; }, true);
        public static void DeleteAll() => Use(s => { s.ints.Clear(); s.floats.Clear(); s.strings.Clear(); return 0; }, true);
        public static void Save() => Use(s => 0, true);
    }
}
