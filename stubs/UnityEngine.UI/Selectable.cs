// Stand-in for UnityEngine.UI's controls (Selectable, ColorBlock, Button, Toggle, Slider, Scrollbar,
// ScrollRect): they hold their values and raise their events as the UI does. A click sent by the
// stand-in EventSystem (see EventSystem.Click) presses a Button or flips a Toggle when the control
// is active and interactable; setting value or isOn raises onValueChanged when it changes, the
// *WithoutNotify setters do not. Nothing is drawn: a ScrollRect holds its normalized position and
// moves it by scroll and drag deltas over the height its content overhangs the viewport.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color selectedColor;
        public Color disabledColor;

        internal static ColorBlock Default => new ColorBlock
        {
            normalColor = new Color32(255, 255, 255, 255),
            highlightedColor = new Color32(245, 245, 245, 255),
            pressedColor = new Color32(200, 200, 200, 255),
            selectedColor = new Color32(245, 245, 245, 255),
            disabledColor = new Color32(200, 200, 200, 128)
        };
    }

    public class Selectable : UIBehaviour, IPointerDownHandler
    {
        public bool interactable { get; set; } = true;

        public Graphic targetGraphic { get; set; }

        /// <summary>
        /// colors and targetGraphic are only held here: no colour transition is played, where Unity
        /// tints the target graphic on hover, press and disable.
        /// </summary>
        public ColorBlock colors { get; set; } = ColorBlock.Default;

        // Interactable itself and under no CanvasGroup that turns interaction off.
        public virtual bool IsInteractable()
        {
            if (!interactable)
                return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup g = t.GetComponent<CanvasGroup>();
                // Unlike Unity, a CanvasGroup that ignores parent groups does not end this walk,
                // so every enabled group up to the root can turn interaction off.
                if (g != null && g.enabled && !g.interactable)
                    return false;
            }
            return true;
        }

        // A press selects the control, as the UI's input module does.
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            if (IsInteractable() && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject);
        }

        internal bool IsActiveAndInteractable(PointerEventData eventData)
        {
            return eventData.button == PointerEventData.InputButton.Left && isActiveAndEnabled && IsInteractable();
        }
    }

    /// <summary>
    /// Unity's Button also presses on a submit event; this stub's Button handles clicks only.
    /// </summary>
    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!IsActiveAndInteractable(eventData))
                return;
            onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool m_IsOn;

        /// <summary>
        /// Only held here; Unity fades this graphic in or out as isOn changes.
        /// </summary>
        public Graphic graphic { get; set; }

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public bool isOn
        {
            get => m_IsOn;
            set => Set(value, true);
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            Set(value, false);
        }

        private void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value)
                return;
            m_IsOn = value;
            if (sendCallback)
                onValueChanged.Invoke(m_IsOn);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!IsActiveAndInteractable(eventData))
                return;
            isOn = !isOn;
        }
    }

    /// <summary>
    /// Unlike Unity's Slider, this stub takes no pointer or drag input, so only code changes the
    /// value, and handleRect is never moved.
    /// </summary>
    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float m_MinValue;
        private float m_MaxValue = 1f;
        private bool m_WholeNumbers;
        private float m_Value;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float minValue
        {
            get => m_MinValue;
            set { if (m_MinValue != value) { m_MinValue = value; Set(m_Value, true); } }
        }

        public float maxValue
        {
            get => m_MaxValue;
            set { if (m_MaxValue != value) { m_MaxValue = value; Set(m_Value, true); } }
        }

        public RectTransform handleRect { get; set; }

        public bool wholeNumbers
        {
            get => m_WholeNumbers;
            set { if (m_WholeNumbers != value) { m_WholeNumbers = value; Set(m_Value, true); } }
        }

        public virtual float value
        {
            get => wholeNumbers ? Mathf.Round(m_Value) : m_Value;
            set => Set(value, true);
        }

        public virtual void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        private void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp(input, minValue, maxValue);
            if (wholeNumbers)
                v = Mathf.Round(v);
            if (m_Value == v)
                return;
            m_Value = v;
            if (sendCallback)
                onValueChanged.Invoke(v);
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

        public class ScrollEvent : UnityEvent<float>
        {
        }

        private float m_Value;

        public Direction direction { get; set; } = Direction.LeftToRight;

        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();

        public float value
        {
            get => m_Value;
            set => Set(value, true);
        }

        internal void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp01(input);
            if (m_Value == v)
                return;
            m_Value = v;
            if (sendCallback)
                onValueChanged.Invoke(v);
        }
    }

    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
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

        private Scrollbar m_VerticalScrollbar;
        private float m_VerticalNormalizedPosition = 1f;

        public RectTransform content { get; set; }

        public RectTransform viewport { get; set; }

        /// <summary>
        /// Only vertical movement exists in this stub: horizontal is held, but no horizontal
        /// position is kept or moved.
        /// </summary>
        public bool horizontal { get; set; } = true;

        public bool vertical { get; set; } = true;

        /// <summary>
        /// Elastic acts as Clamped here, since MoveVertical clamps to 0..1 for both, while Unity
        /// lets elastic content run past its edge and spring back.
        /// </summary>
        public MovementType movementType { get; set; } = MovementType.Elastic;

        public bool inertia { get; set; } = true;

        public float decelerationRate { get; set; } = 0.135f;

        public float scrollSensitivity { get; set; } = 1f;

        public Vector2 velocity { get; set; }

        public virtual void StopMovement()
        {
            velocity = Vector2.zero;
        }

        public ScrollbarVisibility verticalScrollbarVisibility { get; set; }

        // The scrollbar and the view follow each other, as in the UI.
        public Scrollbar verticalScrollbar
        {
            get => m_VerticalScrollbar;
            set
            {
                if (m_VerticalScrollbar != null)
                    m_VerticalScrollbar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
                m_VerticalScrollbar = value;
                if (m_VerticalScrollbar != null)
                {
                    m_VerticalScrollbar.onValueChanged.AddListener(SetVerticalNormalizedPosition);
                    m_VerticalScrollbar.Set(m_VerticalNormalizedPosition, true);
                }
            }
        }

        // 1 is the top of the content, 0 its bottom.
        public float verticalNormalizedPosition
        {
            get => m_VerticalNormalizedPosition;
            set => SetVerticalNormalizedPosition(value);
        }

        private void SetVerticalNormalizedPosition(float value)
        {
            if (m_VerticalNormalizedPosition == value)
                return;
            m_VerticalNormalizedPosition = value;
            if (m_VerticalScrollbar != null)
                m_VerticalScrollbar.Set(value, true);
        }

        // Moves the view by a content-space distance, toward the top for a positive delta.
        private void MoveVertical(float delta)
        {
            if (!vertical || content == null)
                return;
            RectTransform view = viewport != null ? viewport : transform as RectTransform;
            float overhang = content.rect.height - (view != null ? view.rect.height : 0f);
            if (overhang <= 0f)
                return;
            float p = m_VerticalNormalizedPosition + delta / overhang;
            if (movementType != MovementType.Unrestricted)
                p = Mathf.Clamp01(p);
            SetVerticalNormalizedPosition(p);
        }

        public virtual void OnScroll(PointerEventData data)
        {
            if (!isActiveAndEnabled)
                return;
            MoveVertical(data.scrollDelta.y * scrollSensitivity);
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            velocity = Vector2.zero;
        }

        // Dragging the content up shows what lies below it.
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !isActiveAndEnabled)
                return;
            MoveVertical(-eventData.delta.y);
        }

        /// <summary>
        /// inertia, decelerationRate and velocity are only held, so the view stops when the drag
        /// ends, unlike Unity, which lets it coast on.
        /// </summary>
        public virtual void OnEndDrag(PointerEventData eventData)
        {
        }
    }
}
