// Stand-in for UnityEngine's asset types (Unity engine): Sprite, Texture/Texture2D (LoadImage reads the PNG/JPEG size),
// Material, MaterialPropertyBlock, Shader, Mesh, Font, AudioClip, AnimationClip, RuntimeAnimatorController: blank data holders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only the size is read (PNG header bytes 16 to 23, or a JPEG start-of-frame marker) and
    /// pixels are never decoded, unlike Unity, which decodes the image into the texture.
    /// </summary>
    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, IT = 10, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21, XMA = 22, VAG = 23, AUDIOQUEUE = 24 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        internal int w, h;
        public virtual int width { get => w; set => w = value; }
        public virtual int height { get => h; set => h = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        byte[] data;
        public Texture2D(int width, int height) { w = width; h = height; }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }
        public static Texture2D whiteTexture => new Texture2D(4, 4) { name = "UnityWhite" };
        public bool LoadImage(byte[] bytes, bool markNonReadable = false)
        {
            data = bytes;
            var d = bytes ?? new byte[0];
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return true;
            }
            if (d.Length > 4 && d[0] == 0xFF && d[1] == 0xD8)
                for (int i = 2; i + 8 < d.Length && d[i] == 0xFF;)
                {
                    int m = d[i + 1], len = (d[i + 2] << 8) | d[i + 3];
                    if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                    {
                        h = (d[i + 5] << 8) | d[i + 6];
                        w = (d[i + 7] << 8) | d[i + 8];
                        return true;
                    }
                    i += 2 + len;
                }
            w = h = 8;
            return false;
        }
        /// <summary>
        /// Returns the bytes last passed to LoadImage as they were, or null if none were, unlike
        /// Unity, which encodes the texture's current pixels as PNG.
        /// </summary>
        public byte[] EncodeToPNG() => data;
        /// <summary>
        /// Both Apply overloads do nothing here. Unity uploads the pixel changes to the GPU.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
    }

    public class Sprite : Object
    {
        Texture2D tex;
        public Texture2D texture => tex ??= new Texture2D((int)rect.width, (int)rect.height) { name = name };
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100;
        public Vector4 border { get; private set; }
        public Bounds bounds => new Bounds((rect.size * 0.5f - pivot) / pixelsPerUnit, rect.size / pixelsPerUnit);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100) =>
            new Sprite { tex = texture, rect = rect, pivot = Vector2.Scale(pivot, rect.size), pixelsPerUnit = pixelsPerUnit, name = texture?.name ?? "" };
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        public static int PropertyToID(string name) { lock (ids) return ids.TryGetValue(name, out var i) ? i : ids[name] = ids.Count + 1; }
        /// <summary>
        /// Any name gives a new shader here, unlike Unity, which returns null for a shader it
        /// cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();
        public void SetFloat(string name, float value) => values[Shader.PropertyToID(name)] = value;
        public void SetFloat(int id, float value) => values[id] = value;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int id) => values.TryGetValue(id, out var v) && v is float f ? f : 0;
        public void SetColor(string name, Color value) => values[Shader.PropertyToID(name)] = value;
        public void SetColor(int id, Color value) => values[id] = value;
        public void SetTexture(string name, Texture value) => values[Shader.PropertyToID(name)] = value;
        public void Clear() => values.Clear();
        public bool isEmpty => values.Count == 0;
    }

    public class Material : Object
    {
        readonly MaterialPropertyBlock props = new MaterialPropertyBlock();
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; foreach (var kv in source.props.values) props.values[kv.Key] = kv.Value; name = source.name; }
        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public int renderQueue { get; set; } = 2000;
        public void SetFloat(string name, float value) => props.SetFloat(name, value);
        public void SetFloat(int id, float value) => props.SetFloat(id, value);
        public float GetFloat(string name) => props.GetFloat(name);
        public float GetFloat(int id) => props.GetFloat(id);
        public void SetInt(string name, int value) => props.SetFloat(name, value);
        public int GetInt(string name) => (int)props.GetFloat(name);
        public void SetColor(string name, Color value) => props.SetColor(name, value);
        public void SetColor(int id, Color value) => props.SetColor(id, value);
        public Color GetColor(string name) => props.values.TryGetValue(Shader.PropertyToID(name), out var v) && v is Color c ? c : Color.white;
        public void SetTexture(string name, Texture value) => props.SetTexture(name, value);
        public Texture GetTexture(string name) => props.values.TryGetValue(Shader.PropertyToID(name), out var v) ? v as Texture : null;
        /// <summary>
        /// True only once the property has been set on this material or copied from its source,
        /// unlike Unity, which checks the properties the shader declares.
        /// </summary>
        public bool HasProperty(string name) => props.values.ContainsKey(Shader.PropertyToID(name));
        /// <summary>
        /// Keywords are ignored here, unlike Unity, which turns shader keywords on and off.
        /// </summary>
        public void EnableKeyword(string keyword) { }
        public void DisableKeyword(string keyword) { }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Bounds bounds { get; set; }
        public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; }
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            bounds = b;
        }
        /// <summary>
        /// Empty here, while Unity computes normals from the triangles.
        /// </summary>
        public void RecalculateNormals() { }
    }

    public class Font : Object
    {
        public int fontSize { get; set; }
    }

    public class AudioClip : Object
    {
        public float length => frequency > 0 ? (float)samples / frequency : 0;
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; }
        public bool LoadAudioData() => true;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
    }

    public class AnimationClip : Object
    {
        public float length { get; set; }
        public float frameRate { get; set; } = 60;
        public bool legacy { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }
}
