// Stand-in for UnityEngine.UI's graphics (Graphic, MaskableGraphic, Image, Text, VertexHelper) and
// UnityEngine.UIVertex: they hold what code sets (colour, material, sprite, fill, raycast target,
// text); nothing is drawn, so the dirty flags are no-ops and a VertexHelper only collects what
// OnPopulateMesh puts in it. A Graphic requires a RectTransform, so adding one to a plain object
// turns its Transform into a RectTransform.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : EventSystems.UIBehaviour
    {
        private static Material s_DefaultGraphicMaterial;

        private Color m_Color = Color.white;
        private Material m_Material;
        private bool m_RaycastTarget = true;

        // The material a graphic draws with when none is set.
        private static Material defaultMaterial
        {
            get
            {
                if (s_DefaultGraphicMaterial == null)
                    s_DefaultGraphicMaterial = new Material(Shader.Find("UI/Default"));
                return s_DefaultGraphicMaterial;
            }
        }

        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        public virtual Material material
        {
            get => m_Material != null ? m_Material : defaultMaterial;
            set => m_Material = value;
        }

        // No material modifier (mask or effect) changes the material here.
        public virtual Material materialForRendering => material;

        public virtual bool raycastTarget
        {
            get => m_RaycastTarget;
            set => m_RaycastTarget = value;
        }

        public RectTransform rectTransform => transform as RectTransform;

        // A graphic always has a CanvasRenderer beside it.
        public CanvasRenderer canvasRenderer
        {
            get
            {
                CanvasRenderer r = GetComponent<CanvasRenderer>();
                return r != null ? r : gameObject.AddComponent<CanvasRenderer>();
            }
        }

        public virtual void SetVerticesDirty()
        {
        }

        public virtual void SetMaterialDirty()
        {
        }

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable { get; set; } = true;
    }

    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple = 0,
            Sliced = 1,
            Tiled = 2,
            Filled = 3
        }

        public enum FillMethod
        {
            Horizontal = 0,
            Vertical = 1,
            Radial90 = 2,
            Radial180 = 3,
            Radial360 = 4
        }

        public enum OriginHorizontal
        {
            Left = 0,
            Right = 1
        }

        private float m_FillAmount = 1f;

        public Sprite sprite { get; set; }

        public Type type { get; set; } = Type.Simple;

        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;

        public int fillOrigin { get; set; }

        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = Mathf.Clamp01(value);
        }

        public bool preserveAspect { get; set; }

        public float pixelsPerUnitMultiplier { get; set; } = 1f;

        // Sizes the rect to the sprite's pixels (sprite and canvas at the same pixels per unit).
        public void SetNativeSize()
        {
            RectTransform rt = rectTransform;
            if (sprite == null || rt == null)
                return;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
        }
    }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
    }

    // Collects the vertices and triangles a graphic's OnPopulateMesh adds.
    public class VertexHelper
    {
        private readonly List<UIVertex> m_Vertices = new List<UIVertex>();
        private readonly List<int> m_Indices = new List<int>();

        public void Clear()
        {
            m_Vertices.Clear();
            m_Indices.Clear();
        }

        public void AddVert(UIVertex v)
        {
            m_Vertices.Add(v);
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            m_Indices.Add(idx0);
            m_Indices.Add(idx1);
            m_Indices.Add(idx2);
        }
    }
}

namespace UnityEngine
{
    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public Vector4 uv0;

        public static UIVertex simpleVert = new UIVertex
        {
            position = Vector3.zero,
            color = new Color32(255, 255, 255, 255),
            uv0 = Vector4.zero
        };
    }
}
