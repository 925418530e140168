// Stand-in for UnityEngine.UI's layout (layout groups, LayoutElement, ContentSizeFitter,
// LayoutRebuilder), masks (Mask, RectMask2D), mesh effects (Shadow, Outline), CanvasScaler and
// GraphicRaycaster: they hold what code sets; no layout is computed and nothing is drawn.
namespace UnityEngine.UI
{
    public abstract class LayoutGroup : EventSystems.UIBehaviour
    {
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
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
    }

    public class LayoutElement : EventSystems.UIBehaviour
    {
    }

    public class ContentSizeFitter : EventSystems.UIBehaviour
    {
        public enum FitMode
        {
            Unconstrained = 0,
            MinSize = 1,
            PreferredSize = 2
        }
    }

    public class LayoutRebuilder
    {
    }

    public class Mask : EventSystems.UIBehaviour
    {
    }

    public class RectMask2D : EventSystems.UIBehaviour
    {
    }

    public abstract class BaseMeshEffect : EventSystems.UIBehaviour
    {
    }

    public class Shadow : BaseMeshEffect
    {
    }

    public class Outline : Shadow
    {
    }

    public class CanvasScaler : EventSystems.UIBehaviour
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
    }

    public class GraphicRaycaster : EventSystems.BaseRaycaster
    {
    }
}
