// Stand-in for UnityEngine's asset types (Sprite, Texture, Texture2D, RenderTexture, Material,
// Shader, Font, TextAsset, AudioClip, AnimationClip, RuntimeAnimatorController, Mesh) and their
// enums. They hold the values code sets and reads; nothing is loaded from disk or drawn.
namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, BGRA32 = 14 }

    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, ARGB64 = 11 }

    [System.Flags]
    public enum HideFlags
    {
        None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
        DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
    }

    public class RenderTexture : Texture
    {
    }

    public class Sprite : Object
    {
    }

    public class Shader : Object
    {
    }

    public class Material : Object
    {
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
    }

    public class Motion : Object
    {
    }

    public class AnimationClip : Motion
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
