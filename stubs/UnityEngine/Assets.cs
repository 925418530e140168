// Stand-in for UnityEngine's asset types (Texture, Texture2D, RenderTexture, Sprite, Shader,
// Material, MaterialPropertyBlock, Font, TextAsset, Mesh, AudioClip, AnimationClip, Avatar,
// RuntimeAnimatorController) and their enums. Textures keep real pixels; materials keep the
// properties code sets; nothing is loaded from disk or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, BGRA32 = 14 }

    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, ARGB64 = 11 }

    [Flags]
    public enum HideFlags
    {
        None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
        DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
    }

    public class Texture : Object
    {
        protected int m_Width;
        protected int m_Height;

        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    public class Texture2D : Texture
    {
        private Color[] m_Pixels;
        private static Texture2D white;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = width;
            m_Height = height;
            format = textureFormat;
            m_Pixels = new Color[Math.Max(0, width * height)];
            // a new texture is grey until written
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = new Color(205f / 255f, 205f / 255f, 205f / 255f, 205f / 255f);
        }

        public TextureFormat format { get; private set; }

        public override int width { get => m_Width; set => throw new UnityException("Texture2D.width cannot be set; use Reinitialize"); }
        public override int height { get => m_Height; set => throw new UnityException("Texture2D.height cannot be set; use Reinitialize"); }

        public static Texture2D whiteTexture
        {
            get
            {
                if (white == null)
                {
                    white = new Texture2D(4, 4) { name = "UnityWhite" };
                    for (int i = 0; i < white.m_Pixels.Length; i++) white.m_Pixels[i] = Color.white;
                }
                return white;
            }
        }

        /// <summary>
        /// Unity's GetPixel is public and clamps or repeats by wrapMode; this one always clamps, so
        /// (-3, 9) on a 4x4 texture reads (0, 3).
        /// </summary>
        internal Color GetPixel(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0) return Color.clear;
            x = Mathf.Clamp(x, 0, m_Width - 1);
            y = Mathf.Clamp(y, 0, m_Height - 1);
            return m_Pixels[y * m_Width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            m_Pixels[y * m_Width + x] = color;
        }

        public Color[] GetPixels() => (Color[])m_Pixels.Clone();

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > m_Width || y + blockHeight > m_Height)
                throw new ArgumentException("Texture rectangle is out of bounds");
            var block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(m_Pixels, (y + j) * m_Width + x, block, j * blockWidth, blockWidth);
            return block;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != m_Pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, m_Pixels, colors.Length);
        }

        // Copies from the active render target; nothing is drawn here, so the pixels read are clear.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            int w = (int)source.width, h = (int)source.height;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    SetPixel(destX + x, destY + y, RenderTexture.active != null ? RenderTexture.active.GetPixel((int)source.x + x, (int)source.y + y) : Color.clear);
        }

        /// <summary>
        /// The Apply overloads do nothing: pixels are read straight from m_Pixels, so there is no
        /// upload, and makeNoLongerReadable leaves GetPixels working, unlike Unity.
        /// </summary>
        public void Apply() { }

        public void Apply(bool updateMipmaps) { }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public class RenderTexture : Texture
    {
        private Color[] m_Pixels;

        /// <summary>
        /// depth is ignored, and the pixels start clear.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
            m_Width = width;
            m_Height = height;
            m_Pixels = new Color[Math.Max(0, width * height)];
        }

        public static RenderTexture active { get; set; }

        internal Color GetPixel(int x, int y)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return Color.clear;
            return m_Pixels[y * m_Width + x];
        }

        internal void Fill(Color c)
        {
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = c;
        }

        internal void CopyFrom(Texture source)
        {
            for (int y = 0; y < m_Height; y++)
                for (int x = 0; x < m_Width; x++)
                {
                    Color c = Color.clear;
                    if (source is Texture2D t && t.width > 0 && t.height > 0) c = t.GetPixel(x * t.width / Math.Max(1, m_Width), y * t.height / Math.Max(1, m_Height));
                    else if (source is RenderTexture r && r.width > 0 && r.height > 0) c = r.GetPixel(x * r.width / Math.Max(1, m_Width), y * r.height / Math.Max(1, m_Height));
                    m_Pixels[y * m_Width + x] = c;
                }
        }

        /// <summary>
        /// Each call makes a new texture and ignores format; Unity reuses textures from a pool.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height) => new RenderTexture(width, height, 0);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => new RenderTexture(width, height, depthBuffer);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) => new RenderTexture(width, height, depthBuffer);

        /// <summary>
        /// Nothing is freed here; the texture is only unset as the active target.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (active == temp) active = null;
        }
    }

    public class Sprite : Object
    {
        private Texture2D m_Texture;
        private Rect m_Rect;
        private Vector2 m_Pivot;
        private float m_PixelsPerUnit = 100f;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);

        // pivot is given relative to the rect (0..1), kept in pixels as Unity does.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            return new Sprite
            {
                m_Texture = texture,
                m_Rect = rect,
                m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                m_PixelsPerUnit = pixelsPerUnit <= 0f ? 100f : pixelsPerUnit,
            };
        }

        public Texture2D texture => m_Texture;
        public Rect rect => m_Rect;
        public Rect textureRect => m_Rect;
        public Vector2 pivot => m_Pivot;
        public float pixelsPerUnit => m_PixelsPerUnit;

        // The corners of the sprite's quad in local units (a rect sprite has no tighter mesh here).
        public Vector2[] vertices
        {
            get
            {
                Bounds b = bounds;
                return new[] { new Vector2(b.min.x, b.max.y), new Vector2(b.max.x, b.max.y), new Vector2(b.min.x, b.min.y), new Vector2(b.max.x, b.min.y) };
            }
        }

        public Bounds bounds
        {
            get
            {
                Vector3 size = new Vector3(m_Rect.width / m_PixelsPerUnit, m_Rect.height / m_PixelsPerUnit, 0f);
                Vector3 center = new Vector3((m_Rect.width / 2f - m_Pivot.x) / m_PixelsPerUnit, (m_Rect.height / 2f - m_Pivot.y) / m_PixelsPerUnit, 0f);
                return new Bounds(center, size);
            }
        }
    }

    // Shaders are the engine's; Find answers one of that name (none ship, none are compiled).
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        /// <summary>
        /// Unlike Unity, which gives null for a shader it cannot find, any non-empty name yields a
        /// shader, the same one again while it is alive.
        /// </summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (!found.TryGetValue(name, out Shader s) || !IsAlive(s))
            {
                s = new Shader { name = name };
                found[name] = s;
            }
            return s;
        }
    }

    public class Material : Object
    {
        [NonSerialized] private readonly Dictionary<string, object> props = new Dictionary<string, object>();
        [NonSerialized] private readonly HashSet<string> keywords = new HashSet<string>();
        private int m_RenderQueue = -1;

        public Material(Shader shader)
        {
            if (shader == null) throw new ArgumentNullException(nameof(shader));
            this.shader = shader;
            name = "";
        }

        public Material(Material source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            shader = source.shader;
            name = source.name;
            m_RenderQueue = source.m_RenderQueue;
            foreach (var kv in source.props) props[kv.Key] = kv.Value;
            foreach (string k in source.keywords) keywords.Add(k);
        }

        public Shader shader { get; set; }

        public int renderQueue
        {
            get => m_RenderQueue < 0 ? 2000 : m_RenderQueue;
            set => m_RenderQueue = value;
        }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public Texture mainTexture
        {
            get => GetTexture("_MainTex");
            set => SetTexture("_MainTex", value);
        }

        // Every material has a colour and a main texture; other properties exist once set.
        public bool HasProperty(string name) => name == "_Color" || name == "_MainTex" || props.ContainsKey(name);

        public void SetColor(string name, Color value) { props[name] = value; }
        private Color GetColor(string name) => props.TryGetValue(name, out object v) && v is Color c ? c : (name == "_Color" ? Color.white : Color.clear);
        public void SetFloat(string name, float value) { props[name] = value; }
        public float GetFloat(string name) => props.TryGetValue(name, out object v) ? (v is float f ? f : v is int i ? i : 0f) : 0f;
        public void SetInt(string name, int value) { props[name] = (float)value; }
        public void SetVector(string name, Vector4 value) { props[name] = value; }
        public void SetTexture(string name, Texture value) { props[name] = value; }
        private Texture GetTexture(string name) => props.TryGetValue(name, out object v) ? v as Texture : null;
        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { keywords.Remove(keyword); }

        // Readies the material for GL drawing; nothing is drawn here.
        public bool SetPass(int pass) => pass == 0;
    }

    // Per-renderer overrides of material properties.
    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> props = new Dictionary<string, object>();

        public void SetColor(string name, Color value) { props[name] = value; }
        public void SetFloat(string name, float value) { props[name] = value; }
        public void Clear() { props.Clear(); }
    }

    public class Font : Object
    {
    }

    public class TextAsset : Object
    {
        private byte[] m_Bytes = new byte[0];

        public TextAsset() { }
        public TextAsset(string text) { m_Bytes = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes ?? new byte[0]; }

        public string text => System.Text.Encoding.UTF8.GetString(m_Bytes);
        public byte[] bytes => m_Bytes;
        public override string ToString() => text;
    }

    public class Mesh : Object
    {
    }

    public class AudioClip : Object
    {
        private float m_Length;

        /// <summary>
        /// Always 0 here, since nothing sets m_Length.
        /// </summary>
        public float length => m_Length;
    }

    public class Motion : Object
    {
    }

    public class AnimationClip : Motion
    {
    }

    public class Avatar : Object
    {
    }

    public class RuntimeAnimatorController : Object
    {
    }
}

namespace UnityEngine.TextCore
{
    public struct GlyphRect
    {
        public int x;
        public int y;
        public int width;
        public int height;
        public GlyphRect(int x, int y, int width, int height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct GlyphMetrics
    {
        public float width;
        public float height;
        public float horizontalBearingX;
        public float horizontalBearingY;
        public float horizontalAdvance;
        public GlyphMetrics(float width, float height, float bearingX, float bearingY, float advance)
        {
            this.width = width; this.height = height; horizontalBearingX = bearingX; horizontalBearingY = bearingY; horizontalAdvance = advance;
        }
    }
}
