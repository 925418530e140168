// Stand-in for UnityEngine's renderers and cameras (Renderer, SpriteRenderer, LineRenderer,
// TrailRenderer, MeshRenderer, MaterialPropertyBlock, Camera, Canvas, CanvasGroup, CanvasRenderer),
// RectOffset and UnityEngine.Rendering (SortingGroup, BlendMode, ShadowCastingMode, ...). They hold the
// values code sets and reads; nothing is drawn.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public enum LineAlignment { View = 0, TransformZ = 1 }

    public enum LineTextureMode { Stretch = 0, Tile = 1, DistributePerSegment = 2, RepeatPerSegment = 3 }

    public enum SpriteDrawMode { Simple = 0, Sliced = 1, Tiled = 2 }

    public enum SpriteMaskInteraction { None = 0, VisibleInsideMask = 1, VisibleOutsideMask = 2 }

    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class MaterialPropertyBlock
    {
    }

    public class Renderer : Component
    {
    }

    public class SpriteRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
    }

    public class TrailRenderer : Renderer
    {
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Camera : Behaviour
    {
    }

    [System.Flags]
    public enum AdditionalCanvasShaderChannels { None = 0, TexCoord1 = 1, TexCoord2 = 2, TexCoord3 = 4, Normal = 8, Tangent = 16 }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public float scaleFactor { get; set; } = 1f;
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public Camera worldCamera { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get => SortingLayer.IDToName(sortingLayerID); set => sortingLayerID = SortingLayer.NameToID(value); }
        public AdditionalCanvasShaderChannels additionalShaderChannels { get; set; }

        // A canvas below another canvas is nested; the top one is the root.
        public bool isRootCanvas => transform == null || transform.parent == null || transform.parent.GetComponentInParent<Canvas>(true) == null;

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform?.parent; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null) root = c;
                }
                return root;
            }
        }

        // No layout runs here, so there is nothing to bring up to date.
        public static void ForceUpdateCanvases() { }
    }

    // Sorting layers by name; only "Default" (id 0) exists until code names another.
    public static class SortingLayer
    {
        private static readonly System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string> { "Default" };

        public static int NameToID(string name)
        {
            if (string.IsNullOrEmpty(name)) return 0;
            int i = names.IndexOf(name);
            if (i < 0) { names.Add(name); i = names.Count - 1; }
            return i;
        }

        public static string IDToName(int id) => id >= 0 && id < names.Count ? names[id] : "";
    }

    public class CanvasGroup : Behaviour
    {
    }

    public class CanvasRenderer : Component
    {
    }

    // Padding of a layout group.
    [System.Serializable]
    public class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }
}

namespace UnityEngine.Rendering
{
    public enum BlendMode
    {
        Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5,
        OneMinusSrcColor = 6, DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10
    }

    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }

    public enum GraphicsDeviceType { OpenGL2 = 0, Direct3D11 = 2, Null = 4, OpenGLCore = 17, Vulkan = 21 }

    public enum CullMode { Off = 0, Front = 1, Back = 2 }

    public enum RenderQueue { Background = 1000, Geometry = 2000, AlphaTest = 2450, GeometryLast = 2500, Transparent = 3000, Overlay = 4000 }

    public static class GraphicsSettings
    {
    }

    public class SortingGroup : Behaviour
    {
    }
}
