// Stand-in for UnityEngine's built-in components (Unity engine): renderers, colliders, Rigidbody, Camera (plain projection
// math), Canvas, CanvasGroup, Animator/Animation (parameters held, nothing animates), AudioSource/AudioListener (nothing
// sounds), Light, ParticleSystem (modules proxy the system's values).
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        /// <summary>
        /// Here visible means enabled on an active object, while Unity reports whether any camera
        /// renders it.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        /// <summary>
        /// material and sharedMaterial are one reference in this stub, unlike Unity, where reading
        /// material makes a per-renderer copy.
        /// </summary>
        public Material material { get; set; }
        public Material sharedMaterial { get => material; set => material = value; }
        public Material[] materials { get; set; } = new Material[0];
        public Material[] sharedMaterials { get => materials; set => materials = value; }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        internal virtual Vector3 LocalSize => Vector3.zero;
        /// <summary>
        /// Size comes from LocalSize scaled by lossyScale, and rotation is ignored. MeshRenderer
        /// keeps zero size here, unlike Unity, which uses the mesh's bounds.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.Scale(LocalSize, transform.lossyScale));
        MaterialPropertyBlock block;
        public void SetPropertyBlock(MaterialPropertyBlock properties) => block = properties;
        public void GetPropertyBlock(MaterialPropertyBlock dest) { dest.values.Clear(); if (block != null) foreach (var kv in block.values) dest.values[kv.Key] = kv.Value; }
    }

    public class MeshRenderer : Renderer { }
    public class MeshFilter : Component { public Mesh mesh { get; set; } public Mesh sharedMesh { get => mesh; set => mesh = value; } }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        internal override Vector3 LocalSize => sprite != null ? sprite.bounds.size : Vector3.zero;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
        public float startWidth { get; set; } = 1;
        public float endWidth { get; set; } = 1;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool useWorldSpace { get; set; } = true;
        public void SetPosition(int index, Vector3 position) => points[index] = position;
        public Vector3 GetPosition(int index) => points[index];
        public void SetPositions(Vector3[] positions) { points = (Vector3[])positions.Clone(); }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        /// <summary>
        /// Zero-size bounds at the position, which SphereCollider and MeshCollider inherit here,
        /// unlike Unity, which sizes them to their shapes.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale));
    }
    public class SphereCollider : Collider { public Vector3 center { get; set; } public float radius { get; set; } = 0.5f; }
    public class MeshCollider : Collider { public Mesh sharedMesh { get; set; } }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float mass { get; set; } = 1;
        /// <summary>
        /// Velocity changes at once by force / mass * fixedDeltaTime, so force 10 on mass 2 with a
        /// 0.02 step adds 0.1. Unity applies forces in the next physics step.
        /// </summary>
        public void AddForce(Vector3 force) { if (!isKinematic) velocity += force / mass * Time.fixedDeltaTime; }
    }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public sealed class Camera : Behaviour
    {
        float? aspectSet;
        public static Camera main => Engine.AllLive<Camera>(false).Find(c => c.enabled && c.CompareTag("MainCamera"));
        public static Camera[] allCameras => Engine.AllLive<Camera>(false).FindAll(c => c.enabled).ToArray();
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5;
        public float fieldOfView { get; set; } = 60;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public float aspect { get => aspectSet ?? (float)Screen.width / Screen.height; set => aspectSet = value; }
        public void ResetAspect() => aspectSet = null;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public Rect pixelRect => new Rect(0, 0, pixelWidth, pixelHeight);
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);

        float HalfHeight(float z) => orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            var h = HalfHeight(v.z);
            return transform.position + transform.rotation * new Vector3((v.x * 2 - 1) * h * aspect, (v.y * 2 - 1) * h, v.z);
        }
        public Vector3 WorldToViewportPoint(Vector3 w)
        {
            var l = Quaternion.Inverse(transform.rotation) * (w - transform.position);
            var h = HalfHeight(l.z);
            return h == 0 ? new Vector3(0.5f, 0.5f, l.z) : new Vector3(l.x / (h * aspect) * 0.5f + 0.5f, l.y / h * 0.5f + 0.5f, l.z);
        }
        public Vector3 ScreenToViewportPoint(Vector3 s) => new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z);
        public Vector3 ViewportToScreenPoint(Vector3 v) => new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        public Vector3 ScreenToWorldPoint(Vector3 s) => ViewportToWorldPoint(ScreenToViewportPoint(s));
        public Vector3 WorldToScreenPoint(Vector3 w) => ViewportToScreenPoint(WorldToViewportPoint(w));
        public Ray ViewportPointToRay(Vector3 v) => orthographic
            ? new Ray(ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane)), transform.forward)
            : new Ray(transform.position, ViewportToWorldPoint(new Vector3(v.x, v.y, 1)) - transform.position);
        public Ray ScreenPointToRay(Vector3 s) => ViewportPointToRay(ScreenToViewportPoint(s));
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100;
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public float scaleFactor { get; set; } = 1;
        public float referencePixelsPerUnit { get; set; } = 100;
        public bool pixelPerfect { get; set; }
        public bool isRootCanvas => rootCanvas == this;
        public Canvas rootCanvas
        {
            get
            {
                var r = this;
                for (var t = transform.parent; t != null; t = t.parent) { var c = t.GetComponent<Canvas>(); if (c != null) r = c; }
                return r;
            }
        }
        /// <summary>
        /// Empty in this stub, while Unity rebuilds the canvas layouts here.
        /// </summary>
        public static void ForceUpdateCanvases() { }
        internal override void OnAdded()
        {
            if (transform.parent == null && transform is RectTransform rt)
            {
                rt.sizeDelta = new Vector2(Screen.width, Screen.height);
                rt.anchoredPosition = rt.sizeDelta / 2;
            }
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public struct AnimatorStateInfo
    {
        internal int hash; internal float time;
        public bool IsName(string name) => Animator.StringToHash(name) == hash;
        public int shortNameHash => hash;
        public float normalizedTime => time;
        public float length => 0;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        int state;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1;
        public bool applyRootMotion { get; set; }
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (var c in name ?? "") h = (h ^ c) * 16777619;
                return (int)h;
            }
        }
        public void SetBool(string name, bool value) => parameters[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => parameters[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => parameters.TryGetValue(id, out var v) && v is bool b && b;
        public void SetFloat(string name, float value) => parameters[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => parameters[id] = value;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => parameters.TryGetValue(id, out var v) && v is float f ? f : 0;
        public void SetInteger(string name, int value) => parameters[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => parameters[id] = value;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => parameters.TryGetValue(id, out var v) && v is int i ? i : 0;
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        /// <summary>
        /// A trigger stays set until ResetTrigger or Rebind, while Unity clears it when a
        /// transition uses it.
        /// </summary>
        public void SetTrigger(int id) => parameters[id] = true;
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => parameters.Remove(id);
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => state = StringToHash(stateName);
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) => state = stateNameHash;
        /// <summary>
        /// The layer is ignored and normalizedTime is always 1, with a length of 0, unlike Unity,
        /// which reports the playing state's progress and duration.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { hash = state, time = 1 };
        public void Rebind() { parameters.Clear(); state = 0; }
    }

    public class Animation : Behaviour, System.Collections.IEnumerable
    {
        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        /// <summary>
        /// Never true in this stub, unlike Unity, where it is true while a clip plays.
        /// </summary>
        public bool isPlaying => false;
        public bool Play() => clip != null;
        /// <summary>
        /// Returns true even for a name with no clip, while Unity returns false when it cannot
        /// play.
        /// </summary>
        public bool Play(string animation) => true;
        public void Stop() { }
        public void Stop(string name) { }
        public System.Collections.IEnumerator GetEnumerator() { yield break; }
    }

    public class AudioSource : Behaviour
    {
        double endsAt = -1;
        public AudioClip clip { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float volume { get; set; } = 1;
        public float pitch { get; set; } = 1;
        public float time { get; set; }
        /// Playing after Play until the clip's length has passed in simulated time (for ever when looping or of unknown length).
        public bool isPlaying => endsAt >= 0 && (loop || clip == null || clip.length <= 0 || Time.now < endsAt);
        public void Play() => endsAt = Time.now + (clip != null ? clip.length : 0);
        /// <summary>
        /// Delays are ignored here and playback starts at once, unlike Unity.
        /// </summary>
        public void Play(ulong delay) => Play();
        public void PlayDelayed(float delay) => Play();
        public void PlayOneShot(AudioClip clip, float volumeScale = 1) { }
        public void Stop() => endsAt = -1;
        /// <summary>
        /// Pause acts as Stop here, so UnPause restarts the full clip length instead of resuming as
        /// Unity does.
        /// </summary>
        public void Pause() => endsAt = -1;
        public void UnPause() => Play();
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1;
        public static bool pause { get; set; }
    }

    public enum LightType { Spot, Directional, Point, Area }
    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1;
        public float range { get; set; } = 10;
    }

    public sealed class ParticleSystem : Component
    {
        bool playing;
        float rateMin = 10, rateMax = 10, duration = 5;
        bool emitting = true, looping = true;
        public struct MinMaxCurve
        {
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float constant { get => constantMax; set { constantMin = constantMax = value; } }
            public MinMaxCurve(float constant) { constantMin = constantMax = constant; }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.emitting; set => ps.emitting = value; }
            public MinMaxCurve rateOverTime { get => new MinMaxCurve(ps.rateMin, ps.rateMax); set { ps.rateMin = value.constantMin; ps.rateMax = value.constantMax; } }
            public float rateOverTimeMultiplier { get => ps.rateMax; set => ps.rateMin = ps.rateMax = value; }
        }
        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration { get => ps.duration; set => ps.duration = value; }
            public bool loop { get => ps.looping; set => ps.looping = value; }
        }
        public EmissionModule emission => new EmissionModule(this);
        public MainModule main => new MainModule(this);
        public bool isPlaying => playing;
        public bool isStopped => !playing;
        /// <summary>
        /// Always 0, and Emit makes nothing, since no particles exist in this stub.
        /// </summary>
        public int particleCount => 0;
        public void Play() => Play(true);
        public void Play(bool withChildren) { playing = true; if (withChildren) foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) p.playing = true; }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) { playing = false; if (withChildren) foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) p.playing = false; }
        /// <summary>
        /// Pauses only this system, unlike Unity, whose Pause includes children by default.
        /// </summary>
        public void Pause() => playing = false;
        public void Clear() { }
        public void Emit(int count) { }
    }
}
