// Stand-in for UnityEngine.UI's layout (layout groups, LayoutElement, ContentSizeFitter,
// LayoutRebuilder), masks (Mask, RectMask2D), mesh effects (Shadow, Outline), CanvasScaler and
// GraphicRaycaster: they hold what code sets. No layout is computed and nothing is drawn, so a
// rebuild that LayoutRebuilder asks for leaves every rect as code set it. A GraphicRaycaster finds
// its canvas's raycast-target graphics under a screen point for EventSystem.RaycastAll.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();

        public TextAnchor childAlignment { get; set; } = TextAnchor.UpperLeft;
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }

        public bool childForceExpandWidth { get; set; } = true;

        public bool childForceExpandHeight { get; set; } = true;

        public bool childControlWidth { get; set; } = true;

        public bool childControlHeight { get; set; } = true;
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner
        {
            UpperLeft = 0,
            UpperRight = 1,
            LowerLeft = 2,
            LowerRight = 3
        }

        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        public enum Constraint
        {
            Flexible = 0,
            FixedColumnCount = 1,
            FixedRowCount = 2
        }

        private int m_ConstraintCount = 2;

        public Corner startCorner { get; set; } = Corner.UpperLeft;

        public Axis startAxis { get; set; } = Axis.Horizontal;

        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);

        public Vector2 spacing { get; set; } = Vector2.zero;

        public Constraint constraint { get; set; } = Constraint.Flexible;

        // At least one column or row.
        public int constraintCount
        {
            get => m_ConstraintCount;
            set => m_ConstraintCount = Mathf.Max(1, value);
        }
    }

    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout { get; set; }

        public float minWidth { get; set; } = -1f;

        public float minHeight { get; set; } = -1f;

        public float preferredWidth { get; set; } = -1f;

        public float preferredHeight { get; set; } = -1f;

        public float flexibleWidth { get; set; } = -1f;

        public float flexibleHeight { get; set; } = -1f;
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode
        {
            Unconstrained = 0,
            MinSize = 1,
            PreferredSize = 2
        }

        public FitMode horizontalFit { get; set; } = FitMode.Unconstrained;

        public FitMode verticalFit { get; set; } = FitMode.Unconstrained;
    }

    public class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }

        public static void MarkLayoutForRebuild(RectTransform rect)
        {
        }
    }

    public class Mask : UIBehaviour
    {
        public bool showMaskGraphic { get; set; } = true;
    }

    public class RectMask2D : UIBehaviour
    {
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
    }

    public class Shadow : BaseMeshEffect
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);

        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
    }

    public class Outline : Shadow
    {
    }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize = 0,
            ScaleWithScreenSize = 1,
            ConstantPhysicalSize = 2
        }

        public enum ScreenMatchMode
        {
            MatchWidthOrHeight = 0,
            Expand = 1,
            Shrink = 2
        }

        public ScaleMode uiScaleMode { get; set; } = ScaleMode.ConstantPixelSize;

        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);

        public ScreenMatchMode screenMatchMode { get; set; } = ScreenMatchMode.MatchWidthOrHeight;

        public float matchWidthOrHeight { get; set; }
    }

    public class GraphicRaycaster : BaseRaycaster
    {
        // The raycast-target graphics drawn on this canvas (not on a canvas nested in it) whose
        // rect holds the point, unless a CanvasGroup above them blocks raycasts.
        internal override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas == null)
                return;
            Camera cam = canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
            Graphic[] graphics = GetComponentsInChildren<Graphic>();
            for (int depth = 0; depth < graphics.Length; depth++)
            {
                Graphic g = graphics[depth];
                if (!g.raycastTarget || !g.isActiveAndEnabled || g.GetComponentInParent<Canvas>() != canvas)
                    continue;
                if (g.rectTransform == null || !RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position, cam))
                    continue;
                if (BlockedByCanvasGroup(g.transform))
                    continue;
                // Here depth is the graphic's index in child order and the list is left unsorted,
                // unlike Unity, which uses each graphic's drawn depth and sorts hits frontmost
                // first.
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = g.gameObject,
                    module = this,
                    sortingOrder = canvas.sortingOrder,
                    depth = depth
                });
            }
        }

        /// <summary>
        /// Every enabled CanvasGroup up to the root counts in this stub, unlike Unity, where a
        /// group with ignoreParentGroups stops the walk and raycast filters such as a Mask can also
        /// reject the point.
        /// </summary>
        private static bool BlockedByCanvasGroup(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.blocksRaycasts)
                    return true;
            }
            return false;
        }
    }
}
