// Stand-in for UnityEngine.UI's graphics (Graphic, MaskableGraphic, Image, Text, VertexHelper) and
// UnityEngine.UIVertex: they hold what code sets; nothing is drawn.
namespace UnityEngine.UI
{
    public abstract class Graphic : EventSystems.UIBehaviour
    {
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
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
    }

    public class Text : MaskableGraphic
    {
    }

    public class VertexHelper
    {
    }
}

namespace UnityEngine
{
    public struct UIVertex
    {
    }
}
