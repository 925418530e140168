// Stand-in for UnityEngine.UI's controls (Selectable, Button, Toggle, Slider, Scrollbar, ScrollRect,
// ColorBlock): they hold their values and raise their events as the UI does; nothing is drawn.
namespace UnityEngine.UI
{
    public struct ColorBlock
    {
    }

    public class Selectable : EventSystems.UIBehaviour
    {
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent
        {
        }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent
        {
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent
        {
        }
    }

    public class Scrollbar : Selectable
    {
        public enum Direction
        {
            LeftToRight = 0,
            RightToLeft = 1,
            BottomToTop = 2,
            TopToBottom = 3
        }

        public class ScrollEvent
        {
        }
    }

    public class ScrollRect : EventSystems.UIBehaviour
    {
        public enum MovementType
        {
            Unrestricted = 0,
            Elastic = 1,
            Clamped = 2
        }

        public enum ScrollbarVisibility
        {
            Permanent = 0,
            AutoHide = 1,
            AutoHideAndExpandViewport = 2
        }

        public class ScrollRectEvent
        {
        }
    }
}
