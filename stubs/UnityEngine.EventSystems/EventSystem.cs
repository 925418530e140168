// Stand-in for UnityEngine.EventSystems' event system (UIBehaviour, EventSystem, the input modules,
// BaseRaycaster, RaycastResult). No mouse drives it: EventSystem.current is the first enabled
// EventSystem; RaycastAll finds the raycast-target graphics of the enabled GraphicRaycasters'
// canvases whose rects hold the screen point, topmost first; and a start or a test acts as the
// player's pointer with Hover, Click, Drag and Scroll (or Send for one event), which send the
// events to an object's handlers as the UI's input module does: enter and exit to the object and
// its parents, down, up, click, drag and scroll to the nearest handler up the hierarchy. They
// also move Input.mousePosition to the object and press the mouse button or turn the wheel in
// Input, so that scripts polling Input see the same act on the next frame.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

        private GameObject m_CurrentSelected;
        private GameObject m_PointerEnter;

        // Systems dropped without OnDisable (a reset of the engine) no longer count.
        public static EventSystem current
        {
            get
            {
                s_EventSystems.RemoveAll(e => e == null);
                return s_EventSystems.Count > 0 ? s_EventSystems[0] : null;
            }
        }

        public int pixelDragThreshold { get; set; } = 10;

        public GameObject currentSelectedGameObject => m_CurrentSelected;

        public void SetSelectedGameObject(GameObject selected)
        {
            m_CurrentSelected = selected;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_EventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            s_EventSystems.Remove(this);
            base.OnDisable();
        }

        // Whether the mouse is over a UI object that takes raycasts.
        public bool IsPointerOverGameObject()
        {
            var hits = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = Input.mousePosition }, hits);
            return hits.Count > 0;
        }

        // Every UI object under eventData.position, topmost first: higher canvas sorting order
        // first, then later in the drawing order first.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (BaseRaycaster raycaster in FindObjectsOfType<BaseRaycaster>())
            {
                if (raycaster.isActiveAndEnabled)
                    raycaster.Raycast(eventData, raycastResults);
            }
            raycastResults.Sort((a, b) => a.sortingOrder != b.sortingOrder
                ? b.sortingOrder.CompareTo(a.sortingOrder)
                : b.depth.CompareTo(a.depth));
        }

        // The stand-in pointer moves onto target (null: off every object): exit goes to the objects
        // it leaves, enter to those it comes over, each the object and its parents.
        public void Hover(GameObject target)
        {
            if (target == m_PointerEnter)
                return;
            PointerEventData eventData = NewEventData(target, PointerEventData.InputButton.Left);
            if (target != null)
                Input.mousePosition = eventData.position;
            Transform common = null;
            if (target != null)
            {
                for (Transform t = target.transform; t != null && common == null; t = t.parent)
                    if (m_PointerEnter != null && m_PointerEnter.transform.IsChildOf(t))
                        common = t;
            }
            if (m_PointerEnter != null)
                for (Transform t = m_PointerEnter.transform; t != null && t != common; t = t.parent)
                    ExecuteEvents.Execute(t.gameObject, eventData, ExecuteEvents.pointerExitHandler);
            m_PointerEnter = target;
            if (target != null)
                for (Transform t = target.transform; t != null && t != common; t = t.parent)
                    ExecuteEvents.Execute(t.gameObject, eventData, ExecuteEvents.pointerEnterHandler);
        }

        // A player's click on target: the pointer comes over it, presses and releases. The press
        // selects the Selectable it lands on (or clears the selection), the release goes to the
        // object that took the press, and the click to the object that handles clicks, when that
        // is the same object the press began on.
        public void Click(GameObject target, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            Hover(target);
            PointerEventData eventData = NewEventData(target, button);
            GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            GameObject selectable = ExecuteEvents.GetEventHandler<IPointerDownHandler>(target);
            if (selectable == null || selectable.GetComponent<Selectable>() == null)
                SetSelectedGameObject(null);
            GameObject pressed = ExecuteEvents.ExecuteHierarchy(target, eventData, ExecuteEvents.pointerDownHandler);
            if (pressed == null)
                pressed = clickHandler;
            // The press's frame runs first: scripts polling Input see the button go down while
            // what was pressed is still there; the release and the click come on the next.
            Input.Press(KeyCode.Mouse0 + (int)button);
            Engine.Step();
            ExecuteEvents.Execute(pressed, eventData, ExecuteEvents.pointerUpHandler);
            if (pressed != null && pressed == clickHandler)
                ExecuteEvents.Execute(pressed, eventData, ExecuteEvents.pointerClickHandler);
            Input.Release(KeyCode.Mouse0 + (int)button);
        }

        // Scripts that poll Input see the same press and release on the next frame.
        private static void PressAndRelease(PointerEventData.InputButton button)
        {
            Input.Press(KeyCode.Mouse0 + (int)button);
            Input.Release(KeyCode.Mouse0 + (int)button);
        }

        // A player's drag that starts on target and moves the pointer by delta: press, begin drag,
        // drag, end drag and release; no click follows a drag.
        public void Drag(GameObject target, Vector2 delta, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            Hover(target);
            PointerEventData eventData = NewEventData(target, button);
            GameObject pressed = ExecuteEvents.ExecuteHierarchy(target, eventData, ExecuteEvents.pointerDownHandler);
            if (pressed == null)
                pressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            GameObject dragged = ExecuteEvents.GetEventHandler<IDragHandler>(target);
            ExecuteEvents.Execute(dragged, eventData, ExecuteEvents.initializePotentialDrag);
            ExecuteEvents.Execute(dragged, eventData, ExecuteEvents.beginDragHandler);
            eventData.delta = delta;
            eventData.position += delta;
            ExecuteEvents.Execute(dragged, eventData, ExecuteEvents.dragHandler);
            ExecuteEvents.Execute(dragged, eventData, ExecuteEvents.endDragHandler);
            ExecuteEvents.Execute(pressed, eventData, ExecuteEvents.pointerUpHandler);
            Input.mousePosition = eventData.position;
            PressAndRelease(button);
        }

        // A turn of the mouse wheel over target.
        public void Scroll(GameObject target, Vector2 scrollDelta)
        {
            Hover(target);
            PointerEventData eventData = NewEventData(target, PointerEventData.InputButton.Left);
            eventData.scrollDelta = scrollDelta;
            ExecuteEvents.ExecuteHierarchy(target, eventData, ExecuteEvents.scrollHandler);
            Input.Scroll(scrollDelta);
        }

        // Sends one pointer event to target, as its kind travels (enter and exit to target only);
        // eventData null makes one at target's centre. Returns the object that handled it.
        public GameObject Send(GameObject target, EventTriggerType type, PointerEventData eventData = null)
        {
            if (eventData == null)
                eventData = NewEventData(target, PointerEventData.InputButton.Left);
            switch (type)
            {
                case EventTriggerType.PointerEnter:
                    return ExecuteEvents.Execute(target, eventData, ExecuteEvents.pointerEnterHandler) ? target : null;
                case EventTriggerType.PointerExit:
                    return ExecuteEvents.Execute(target, eventData, ExecuteEvents.pointerExitHandler) ? target : null;
                case EventTriggerType.PointerDown:
                    return ExecuteEvents.ExecuteHierarchy(target, eventData, ExecuteEvents.pointerDownHandler);
                case EventTriggerType.PointerUp:
                    return ExecuteEvents.ExecuteHierarchy(target, eventData, ExecuteEvents.pointerUpHandler);
                case EventTriggerType.PointerClick:
                    return ExecuteEvents.ExecuteHierarchy(target, eventData, ExecuteEvents.pointerClickHandler);
                case EventTriggerType.InitializePotentialDrag:
                    return ExecuteEvents.ExecuteHierarchy(target, eventData, ExecuteEvents.initializePotentialDrag);
                case EventTriggerType.BeginDrag:
                    return ExecuteEvents.ExecuteHierarchy(target, eventData, ExecuteEvents.beginDragHandler);
                case EventTriggerType.Drag:
                    return ExecuteEvents.ExecuteHierarchy(target, eventData, ExecuteEvents.dragHandler);
                case EventTriggerType.EndDrag:
                    return ExecuteEvents.ExecuteHierarchy(target, eventData, ExecuteEvents.endDragHandler);
                case EventTriggerType.Scroll:
                    return ExecuteEvents.ExecuteHierarchy(target, eventData, ExecuteEvents.scrollHandler);
                default:
                    return null;
            }
        }

        // Event data at target's centre on the screen, through the camera of its canvas.
        private PointerEventData NewEventData(GameObject target, PointerEventData.InputButton button)
        {
            var eventData = new PointerEventData(this) { button = button, pointerId = -1 - (int)button };
            if (target == null)
                return eventData;
            Canvas canvas = target.GetComponentInParent<Canvas>();
            Camera cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
            RectTransform rt = target.transform as RectTransform;
            Vector3 world = rt != null ? rt.TransformPoint(rt.rect.center) : target.transform.position;
            eventData.position = RectTransformUtility.WorldToScreenPoint(cam, world);
            eventData.pressEventCamera = cam;
            return eventData;
        }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
    }

    public abstract class PointerInputModule : BaseInputModule
    {
    }

    public class StandaloneInputModule : PointerInputModule
    {
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        // Adds the hits of this raycaster under eventData.position to resultAppendList.
        internal abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
    }

    public struct RaycastResult
    {
        public GameObject gameObject;

        public BaseRaycaster module;

        internal int sortingOrder;

        internal int depth;
    }
}
