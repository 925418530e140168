// Stand-in for UnityEngine's renderers and cameras (Renderer, SpriteRenderer, LineRenderer,
// TrailRenderer, Camera, Canvas, CanvasGroup, CanvasRenderer, SortingLayer, RectOffset,
// RectTransformUtility) and UnityEngine.Rendering (SortingGroup, BlendMode, ShadowCastingMode,
// ...). They hold the values code sets and reads; nothing is drawn. Cameras convert between
// screen, viewport and world points for real.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public enum LineAlignment { View = 0, TransformZ = 1 }

    public enum LineTextureMode { Stretch = 0, Tile = 1, DistributePerSegment = 2, RepeatPerSegment = 3 }

    public enum SpriteDrawMode { Simple = 0, Sliced = 1, Tiled = 2 }

    public enum SpriteTileMode { Continuous = 0, Adaptive = 1 }

    public enum SpriteMaskInteraction { None = 0, VisibleInsideMask = 1, VisibleOutsideMask = 2 }

    public enum SpriteSortPoint { Center = 0, Pivot = 1 }

    [Flags]
    public enum AdditionalCanvasShaderChannels { None = 0, TexCoord1 = 1, TexCoord2 = 2, TexCoord3 = 4, Normal = 8, Tangent = 16 }

    public class Renderer : Component
    {
        private bool m_Enabled = true;
        private Material[] m_Materials = new Material[0];
        [NonSerialized] private MaterialPropertyBlock m_Block;

        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
        }

        // The renderer's own copy of its first material, made on first use as in Unity.
        public Material material
        {
            get
            {
                Material m = sharedMaterial;
                if (m == null) return null;
                // This stub decides whether the renderer already owns its copy by looking at the
                // material's name, so an assigned material whose name already ends in "
                // (Instance)" is handed back uncopied; Unity instead tracks the copy per renderer,
                // whatever the name.
                if (!m.name.EndsWith(" (Instance)"))
                {
                    m = new Material(m) { name = m.name + " (Instance)" };
                    sharedMaterial = m;
                }
                return m;
            }
            set => sharedMaterial = value;
        }

        public int sortingLayerID { get; set; }
        public string sortingLayerName { get => SortingLayer.IDToName(sortingLayerID); set => sortingLayerID = SortingLayer.NameToID(value); }
        public int sortingOrder { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.props.Clear();
            if (m_Block != null) foreach (var kv in m_Block.props) properties.props[kv.Key] = kv.Value;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) { m_Block = null; return; }
            m_Block = new MaterialPropertyBlock();
            foreach (var kv in properties.props) m_Block.props[kv.Key] = kv.Value;
        }

        // World-space box of what is drawn; a plain renderer draws at its position.
        public virtual Bounds bounds => new Bounds(transform != null ? transform.position : Vector3.zero, Vector3.zero);
    }

    public class SpriteRenderer : Renderer
    {
        private Sprite m_Sprite;
        private Vector2 m_Size = Vector2.one;

        public Sprite sprite
        {
            get => m_Sprite;
            set
            {
                m_Sprite = value;
                if (value != null && drawMode == SpriteDrawMode.Simple) m_Size = new Vector2(value.rect.width / value.pixelsPerUnit, value.rect.height / value.pixelsPerUnit);
            }
        }

        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; }
        public Vector2 size { get => m_Size; set => m_Size = value; }
        public SpriteTileMode tileMode { get; set; }
        public float adaptiveModeThreshold { get; set; } = 0.5f;
        public SpriteMaskInteraction maskInteraction { get; set; }
        public SpriteSortPoint spriteSortPoint { get; set; }

        public override Bounds bounds
        {
            get
            {
                if (m_Sprite == null || transform == null) return base.bounds;
                Bounds local = m_Sprite.bounds;
                Vector3 s = transform.lossyScale;
                Vector3 size = drawMode == SpriteDrawMode.Simple ? local.size : new Vector3(m_Size.x, m_Size.y, 0f);
                Vector3 center = drawMode == SpriteDrawMode.Simple ? local.center : Vector3.zero;
                if (flipX) center.x = -center.x;
                if (flipY) center.y = -center.y;
                return new Bounds(transform.TransformPoint(center), new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), 0f));
            }
        }
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] m_Positions = new Vector3[2];

        public int positionCount
        {
            get => m_Positions.Length;
            set { if (value < 0) value = 0; Array.Resize(ref m_Positions, value); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length) throw new UnityException("LineRenderer.SetPosition index out of bounds!");
            m_Positions[index] = position;
        }

        public void SetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, m_Positions.Length);
            Array.Copy(positions, m_Positions, n);
        }

        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public LineAlignment alignment { get; set; }
        public LineTextureMode textureMode { get; set; }
        public Gradient colorGradient { get; set; } = new Gradient();
        public Color startColor { get => colorGradient.Evaluate(0f); set => colorGradient = Gradient.TwoColors(value, endColor); }
        public Color endColor { get => colorGradient.Evaluate(1f); set => colorGradient = Gradient.TwoColors(startColor, value); }
        public AnimationCurve widthCurve { get; set; } = new AnimationCurve(new Keyframe(0f, 1f));
        public float widthMultiplier { get; set; } = 1f;
        public float startWidth { get => widthCurve.Evaluate(0f) * widthMultiplier; set => SetWidths(value, endWidth); }
        public float endWidth { get => widthCurve.Evaluate(1f) * widthMultiplier; set => SetWidths(startWidth, value); }
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }
        public bool generateLightingData { get; set; }

        private void SetWidths(float start, float end)
        {
            float m = widthMultiplier == 0f ? 1f : widthMultiplier;
            widthCurve = new AnimationCurve(new Keyframe(0f, start / m), new Keyframe(1f, end / m));
        }
    }

    // Holds its settings; no trail is recorded since nothing is drawn.
    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public bool emitting { get; set; } = true;
        public bool autodestruct { get; set; }
        public float minVertexDistance { get; set; } = 0.1f;
        public LineAlignment alignment { get; set; }
        public LineTextureMode textureMode { get; set; }
        public Gradient colorGradient { get; set; } = new Gradient();
        public Color startColor { get => colorGradient.Evaluate(0f); set => colorGradient = Gradient.TwoColors(value, endColor); }
        public Color endColor { get => colorGradient.Evaluate(1f); set => colorGradient = Gradient.TwoColors(startColor, value); }
        public AnimationCurve widthCurve { get; set; } = new AnimationCurve(new Keyframe(0f, 1f));
        public float widthMultiplier { get; set; } = 1f;
        public float startWidth { get => widthCurve.Evaluate(0f) * widthMultiplier; set => SetWidths(value, endWidth); }
        public float endWidth { get => widthCurve.Evaluate(1f) * widthMultiplier; set => SetWidths(startWidth, value); }
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }

        private void SetWidths(float start, float end)
        {
            float m = widthMultiplier == 0f ? 1f : widthMultiplier;
            widthCurve = new AnimationCurve(new Keyframe(0f, start / m), new Keyframe(1f, end / m));
        }

        public void Clear() { }
    }

    public class Camera : Behaviour
    {
        // false: perspective with Unity's default 60 degree field of view
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        /// <summary>
        /// Read-only in this stub and always the screen's width over its height, with a zero-height
        /// screen giving 1; in Unity, aspect can also be set, and the set value stays until
        /// ResetAspect is called.
        /// </summary>
        public float aspect => Screen.height == 0 ? 1f : (float)Screen.width / Screen.height;

        // The enabled camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Object o in FindAll(typeof(Camera), false))
                {
                    var c = (Camera)o;
                    if (c.enabled && c.CompareTag("MainCamera")) return c;
                }
                return null;
            }
        }

        /// <summary>
        /// This stub has no fieldOfView to set, unlike Unity, so every perspective camera uses
        /// tan(30°); at depth 10, for example, the half height is about 5.77 world units.
        /// </summary>
        private float HalfHeightAt(float depth) => orthographic ? orthographicSize : Math.Abs(depth) * (float)Math.Tan(30f * Mathf.Deg2Rad);

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = transform.InverseTransformPoint(position);
            Vector3 s = transform.lossyScale;
            local = new Vector3(local.x * s.x, local.y * s.y, local.z * s.z);
            float h = HalfHeightAt(local.z);
            float w = h * aspect;
            if (h == 0f) return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(local.x / (2f * w) + 0.5f, local.y / (2f * h) + 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float h = HalfHeightAt(position.z);
            float w = h * aspect;
            var local = new Vector3((position.x - 0.5f) * 2f * w, (position.y - 0.5f) * 2f * h, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) =>
            ViewportToWorldPoint(new Vector3(position.x / Math.Max(1, Screen.width), position.y / Math.Max(1, Screen.height), position.z));
    }

    [RequireComponent(typeof(RectTransform))]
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
        public Rect pixelRect => new Rect(0f, 0f, Screen.width, Screen.height);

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

        // Screen-space root canvases cover the screen: their RectTransform answers the screen's
        // size and centre.
        internal bool CoversScreen => renderMode != RenderMode.WorldSpace && transform != null && transform.parent == null;

        // No layout runs here, so there is nothing to bring up to date.
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public class CanvasRenderer : Component
    {
        private Material m_Material;
        private Texture m_Texture;

        public bool cullTransparentMesh { get; set; }

        public void SetMaterial(Material material, Texture texture)
        {
            m_Material = material;
            m_Texture = texture;
        }
    }

    // Sorting layers by name; only "Default" (id 0) exists until code names another.
    public static class SortingLayer
    {
        private static readonly List<string> names = new List<string> { "Default" };

        /// <summary>
        /// Here an unknown name is added to the list as a new layer, and its id is its list
        /// position; in Unity, sorting layers come only from the project settings and their ids are
        /// not positions.
        /// </summary>
        public static int NameToID(string name)
        {
            if (string.IsNullOrEmpty(name)) return 0;
            int i = names.IndexOf(name);
            if (i < 0) { names.Add(name); i = names.Count - 1; }
            return i;
        }

        public static string IDToName(int id) => id >= 0 && id < names.Count ? names[id] : "";
    }

    // Padding of a layout group.
    [Serializable]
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

    // Screen points against RectTransforms. With no camera (an overlay canvas) world space is
    // screen pixels.
    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            Vector3 s = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(s.x, s.y);
        }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            if (rect == null) return false;
            if (cam == null) { worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect.position.z); return true; }
            // The point is placed at the rect's depth along the camera's forward axis. This agrees
            // with Unity, which intersects the screen ray with the rect's plane, only when the
            // rect faces the camera; the stub also never returns false for a ray that misses that
            // plane.
            float depth = cam.transform.InverseTransformPoint(rect.position).z;
            worldPoint = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, depth));
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 world)) return false;
            Vector3 l = rect.InverseTransformPoint(world);
            localPoint = new Vector2(l.x, l.y);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local)) return false;
            Rect r = rect.rect;
            return local.x >= r.xMin && local.x <= r.xMax && local.y >= r.yMin && local.y <= r.yMax;
        }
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

    public enum LightProbeUsage { Off = 0, BlendProbes = 1, UseProxyVolume = 2, CustomProvided = 4 }

    public enum GraphicsDeviceType { OpenGL2 = 0, Direct3D11 = 2, Null = 4, OpenGLCore = 17, Vulkan = 21 }

    public enum CullMode { Off = 0, Front = 1, Back = 2 }

    public enum RenderQueue { Background = 1000, Geometry = 2000, AlphaTest = 2450, GeometryLast = 2500, Transparent = 3000, Overlay = 4000 }

    public static class GraphicsSettings
    {
        public static bool useScriptableRenderPipelineBatching { get; set; }
    }

    public class SortingGroup : Behaviour
    {
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get => SortingLayer.IDToName(sortingLayerID); set => sortingLayerID = SortingLayer.NameToID(value); }
        public int sortingOrder { get; set; }
    }
}
