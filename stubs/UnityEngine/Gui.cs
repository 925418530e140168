// Stand-in for UnityEngine's immediate-mode drawing (GUI, GUIStyle, GUISkin, GL, Gizmos,
// Graphics): nothing is drawn here. GUI and Gizmos calls do nothing; GUIStyle holds its settings;
// GL.Clear and Graphics.Blit fill and copy render textures' pixels.
namespace UnityEngine
{
    public class GUIStyle
    {
        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            fontSize = other.fontSize;
            richText = other.richText;
            alignment = other.alignment;
        }

        public int fontSize { get; set; }
        public bool richText { get; set; }
        public TextAnchor alignment { get; set; }
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle box { get; set; } = new GUIStyle();
        public GUIStyle label { get; set; } = new GUIStyle();
    }

    public static class GUI
    {
        private static GUISkin skinInstance;

        public static GUISkin skin => skinInstance != null ? skinInstance : (skinInstance = ScriptableObject.CreateInstance<GUISkin>());

        public static void Box(Rect position, string text) { }
        public static void Box(Rect position, string text, GUIStyle style) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public static class GL
    {
        public const int QUADS = 7;

        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex3(float x, float y, float z) { }
        public static void TexCoord2(float x, float y) { }

        /// <summary>
        /// clearDepth is ignored, and with no active render texture nothing is cleared, whereas
        /// Unity also clears depth and clears the screen target.
        /// </summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            if (clearColor && RenderTexture.active != null) RenderTexture.active.Fill(backgroundColor);
        }
    }

    public static class Graphics
    {
        /// <summary>
        /// With a null dest nothing happens here, whereas Unity then blits to the screen.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (dest != null) dest.CopyFrom(source);
        }
    }
}
