// Stand-in for smaller UnityEngine pieces (Unity engine): RectTransformUtility (plain math), GUI (draws nothing), GUIUtility
// (the clipboard as a string), Ping (a real ICMP ping: isDone only on a reply, as Unity), RectOffset, UnityEngine.Audio
// mixers (values kept) and UnityEngine.Analytics (events recorded, nothing sent).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class RectTransformUtility
    {
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = screenPoint;
            if (cam == null) return true;
            var ray = cam.ScreenPointToRay(screenPoint);
            var plane = new Plane(rect.rotation * Vector3.back, rect.position);
            if (!plane.Raycast(ray, out var d)) return false;
            worldPoint = ray.GetPoint(d);
            return true;
        }
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out var w)) return false;
            localPoint = rect.InverseTransformPoint(w);
            return true;
        }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam = null) =>
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var p) && rect.rect.Contains(p);
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);
    }

    public static class GUI
    {
        public static void Box(Rect position, string text) { }
        public static void Label(Rect position, string text) { }
        /// <summary>
        /// Never reports a click in this stub, unlike Unity, where it returns true on the frame the
        /// button is clicked.
        /// </summary>
        public static bool Button(Rect position, string text) => false;
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    public sealed class Ping
    {
        public Ping(string address)
        {
            ip = address;
            var p = new System.Net.NetworkInformation.Ping();
            p.SendPingAsync(address, 3000).ContinueWith(t =>
            {
                if (t.Status == System.Threading.Tasks.TaskStatus.RanToCompletion && t.Result.Status == System.Net.NetworkInformation.IPStatus.Success)
                { time = (int)t.Result.RoundtripTime; isDone = true; }
                p.Dispose();
            });
        }
        public string ip { get; }
        volatile bool done;
        public bool isDone { get => done; private set => done = value; }
        public int time { get; private set; } = -1;
        /// <summary>
        /// Does nothing in this stub, while Unity frees the ping there; the reply handler above
        /// disposes the system ping by itself.
        /// </summary>
        public void DestroyPing() { }
    }

    [Serializable]
    public class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { public AudioMixer audioMixer { get; set; } }
    /// <summary>
    /// Leaves the mixer's values as they are in this stub, unlike Unity, which blends the mixer
    /// toward this snapshot over timeToReach seconds.
    /// </summary>
    public class AudioMixerSnapshot : Object { public void TransitionTo(float timeToReach) { } }

    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        /// <summary>
        /// Accepts any name and returns true in this stub; Unity returns false when the mixer
        /// exposes no parameter of that name.
        /// </summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
        public bool ClearFloat(string name) => values.Remove(name);
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

    public static class Analytics
    {
        /// Stand-in only: the custom events recorded, in order.
        public static readonly List<(string name, IDictionary<string, object> data)> Recorded = new List<(string, IDictionary<string, object>)>();
        public static bool enabled { get; set; } = true;
        public static AnalyticsResult CustomEvent(string customEventName) => CustomEvent(customEventName, null);
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            lock (Recorded) Recorded.Add((customEventName, eventData));
            return AnalyticsResult.Ok;
        }
    }
}
