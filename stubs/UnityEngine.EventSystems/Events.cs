// Stand-in for UnityEngine.EventSystems' event data (BaseEventData, PointerEventData), the pointer
// and drag handler interfaces, EventTrigger and ExecuteEvents: events reach the enabled components
// of an object that implement the handler, as in the UI; an EventTrigger runs the callbacks of its
// entries for the event's type.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped here, unlike Unity, where the event data keeps it
        /// and reads the current input module and selected object through it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem)
        {
        }

        public bool used { get; private set; }

        public void Use()
        {
            used = true;
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public InputButton button { get; set; } = InputButton.Left;

        public int pointerId { get; set; } = -1;

        public Vector2 position { get; set; }

        public Vector2 delta { get; set; }

        public Vector2 scrollDelta { get; set; }

        // The camera of the canvas the press landed on; none for a screen-space overlay canvas.
        public Camera pressEventCamera { get; internal set; }
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IInitializePotentialDragHandler : IEventSystemHandler
    {
        void OnInitializePotentialDrag(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public interface IScrollHandler : IEventSystemHandler
    {
        void OnScroll(PointerEventData eventData);
    }

    public enum EventTriggerType
    {
        PointerEnter = 0,
        PointerExit = 1,
        PointerDown = 2,
        PointerUp = 3,
        PointerClick = 4,
        Drag = 5,
        Drop = 6,
        Scroll = 7,
        InitializePotentialDrag = 12,
        BeginDrag = 13,
        EndDrag = 14
    }

    /// <summary>
    /// There is no OnDrop here, unlike Unity's EventTrigger, which also handles drop, select and
    /// submit events, so entries of type Drop never run in this stub.
    /// </summary>
    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler,
        IPointerUpHandler, IPointerClickHandler, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler,
        IEndDragHandler, IScrollHandler
    {
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;

            public TriggerEvent callback = new TriggerEvent();
        }

        /// <summary>
        /// Getter only in this stub, unlike Unity's EventTrigger, whose triggers list can also be
        /// replaced through a setter.
        /// </summary>
        public List<Entry> triggers { get; } = new List<Entry>();

        private void Execute(EventTriggerType id, BaseEventData eventData)
        {
            for (int i = 0; i < triggers.Count; i++)
            {
                Entry ent = triggers[i];
                if (ent.eventID == id && ent.callback != null)
                    ent.callback.Invoke(eventData);
            }
        }

        public virtual void OnPointerEnter(PointerEventData eventData) { Execute(EventTriggerType.PointerEnter, eventData); }

        public virtual void OnPointerExit(PointerEventData eventData) { Execute(EventTriggerType.PointerExit, eventData); }

        public virtual void OnPointerDown(PointerEventData eventData) { Execute(EventTriggerType.PointerDown, eventData); }

        public virtual void OnPointerUp(PointerEventData eventData) { Execute(EventTriggerType.PointerUp, eventData); }

        public virtual void OnPointerClick(PointerEventData eventData) { Execute(EventTriggerType.PointerClick, eventData); }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { Execute(EventTriggerType.InitializePotentialDrag, eventData); }

        public virtual void OnBeginDrag(PointerEventData eventData) { Execute(EventTriggerType.BeginDrag, eventData); }

        public virtual void OnDrag(PointerEventData eventData) { Execute(EventTriggerType.Drag, eventData); }

        public virtual void OnEndDrag(PointerEventData eventData) { Execute(EventTriggerType.EndDrag, eventData); }

        public virtual void OnScroll(PointerEventData eventData) { Execute(EventTriggerType.Scroll, eventData); }
    }

    public static class ExecuteEvents
    {
        /// <summary>
        /// Internal here, unlike Unity, where ExecuteEvents, its handler functions and Execute are
        /// public and can be called from game code.
        /// </summary>
        internal delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        internal static readonly EventFunction<IPointerEnterHandler> pointerEnterHandler = (h, d) => h.OnPointerEnter((PointerEventData)d);
        internal static readonly EventFunction<IPointerExitHandler> pointerExitHandler = (h, d) => h.OnPointerExit((PointerEventData)d);
        internal static readonly EventFunction<IPointerDownHandler> pointerDownHandler = (h, d) => h.OnPointerDown((PointerEventData)d);
        internal static readonly EventFunction<IPointerUpHandler> pointerUpHandler = (h, d) => h.OnPointerUp((PointerEventData)d);
        internal static readonly EventFunction<IPointerClickHandler> pointerClickHandler = (h, d) => h.OnPointerClick((PointerEventData)d);
        internal static readonly EventFunction<IInitializePotentialDragHandler> initializePotentialDrag = (h, d) => h.OnInitializePotentialDrag((PointerEventData)d);
        internal static readonly EventFunction<IBeginDragHandler> beginDragHandler = (h, d) => h.OnBeginDrag((PointerEventData)d);
        internal static readonly EventFunction<IDragHandler> dragHandler = (h, d) => h.OnDrag((PointerEventData)d);
        internal static readonly EventFunction<IEndDragHandler> endDragHandler = (h, d) => h.OnEndDrag((PointerEventData)d);
        internal static readonly EventFunction<IScrollHandler> scrollHandler = (h, d) => h.OnScroll((PointerEventData)d);

        // A component handles an event when it implements the handler and, being a Behaviour, is
        // active and enabled.
        private static bool ShouldSendToComponent<T>(Component component) where T : IEventSystemHandler
        {
            if (!(component is T))
                return false;
            Behaviour behaviour = component as Behaviour;
            return behaviour == null || behaviour.isActiveAndEnabled;
        }

        private static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler
        {
            if (go == null || !go.activeInHierarchy)
                return false;
            foreach (Component c in go.GetComponents<Component>())
                if (ShouldSendToComponent<T>(c))
                    return true;
            return false;
        }

        // Runs the handlers of target, in component order; false when it has none.
        internal static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy)
                return false;
            var handlers = new List<T>();
            foreach (Component c in target.GetComponents<Component>())
                if (ShouldSendToComponent<T>(c))
                    handlers.Add((T)(object)c);
            // A handler that throws stops the loop and the exception reaches the caller, unlike
            // Unity, which logs each handler's exception and goes on to the next handler.
            foreach (T h in handlers)
                functor(h, eventData);
            return handlers.Count > 0;
        }

        // Runs the handlers of root or of its nearest parent that has some; returns that object.
        internal static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
                if (Execute(t.gameObject, eventData, callbackFunction))
                    return t.gameObject;
            return null;
        }

        // The object, root or its nearest parent, that would handle the event; null when none.
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
                if (CanHandleEvent<T>(t.gameObject))
                    return t.gameObject;
            return null;
        }
    }
}
