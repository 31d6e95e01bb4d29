// Stand-in for Unity's UnityEngine.EventSystems: handler interfaces, event data, EventTrigger, and pointer delivery to named objects (no raycasting).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public abstract class BaseRaycaster : UIBehaviour { }

    public class EventSystem : UIBehaviour
    {
        /// <summary>
        /// Nothing in this stub assigns current, so it stays null until the host sets it, whereas
        /// Unity sets it when an EventSystem is enabled.
        /// </summary>
        public static EventSystem current { get; set; }
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped here, while Unity keeps it on the event data.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }

        public Vector2 position;
        public Vector2 delta;
        public Vector2 pressPosition;
        public InputButton button;
        public bool dragging;
        public bool eligibleForClick;
        public GameObject pointerPress;
        public GameObject pointerDrag;
        public Camera pressEventCamera;

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public enum EventTriggerType
    {
        PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Drag, Drop, Scroll, UpdateSelected, Select,
        Deselect, Move, InitializePotentialDrag, BeginDrag, EndDrag, Submit, Cancel
    }

    /// <summary>
    /// Only the six pointer and drag callbacks are implemented, so entries for the other
    /// EventTriggerType values never fire here, while Unity's EventTrigger handles all of them.
    /// </summary>
    public class EventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler,
        IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        void Send(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry entry in triggers.ToArray())
            {
                if (entry.eventID == id && entry.callback != null)
                {
                    entry.callback.Invoke(eventData);
                }
            }
        }

        public virtual void OnPointerDown(PointerEventData eventData) { Send(EventTriggerType.PointerDown, eventData); }
        public virtual void OnPointerUp(PointerEventData eventData) { Send(EventTriggerType.PointerUp, eventData); }
        public virtual void OnPointerClick(PointerEventData eventData) { Send(EventTriggerType.PointerClick, eventData); }
        public virtual void OnBeginDrag(PointerEventData eventData) { Send(EventTriggerType.BeginDrag, eventData); }
        public virtual void OnDrag(PointerEventData eventData) { Send(EventTriggerType.Drag, eventData); }
        public virtual void OnEndDrag(PointerEventData eventData) { Send(EventTriggerType.EndDrag, eventData); }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerDownHandler> pointerDownHandler { get { return (h, d) => h.OnPointerDown((PointerEventData)d); } }
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get { return (h, d) => h.OnPointerUp((PointerEventData)d); } }
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get { return (h, d) => h.OnPointerClick((PointerEventData)d); } }
        public static EventFunction<IBeginDragHandler> beginDragHandler { get { return (h, d) => h.OnBeginDrag((PointerEventData)d); } }
        public static EventFunction<IDragHandler> dragHandler { get { return (h, d) => h.OnDrag((PointerEventData)d); } }
        public static EventFunction<IEndDragHandler> endDragHandler { get { return (h, d) => h.OnEndDrag((PointerEventData)d); } }

        static List<T> Handlers<T>(GameObject target)
        {
            var list = new List<T>();
            if (target == null || !target.activeInHierarchy)
            {
                return list;
            }
            foreach (Component c in target.GetComponents<Component>())
            {
                Behaviour b = c as Behaviour;
                if (c is T && (b == null || b.enabled))
                {
                    list.Add((T)(object)c);
                }
            }
            return list;
        }

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            List<T> handlers = Handlers<T>(target);
            foreach (T h in handlers)
            {
                try
                {
                    functor(h, eventData);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return handlers.Count > 0;
        }

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
            {
                if (Handlers<T>(t.gameObject).Count > 0)
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            GameObject handler = GetEventHandler<T>(root);
            Execute(handler, eventData, callbackFunction);
            return handler;
        }

        static PointerEventData s_Pointer;
        static GameObject s_Over;

        /// <summary>
        /// PointerDown, DragTo, PointerUp and Click exist only in this stub and do no raycasting:
        /// the given target counts as the object under the pointer for the whole gesture, and no
        /// InitializePotentialDrag event is sent.
        /// </summary>
        public static void PointerDown(GameObject target, Vector2 position)
        {
            s_Over = target;
            s_Pointer = new PointerEventData(EventSystem.current);
            s_Pointer.position = s_Pointer.pressPosition = position;
            s_Pointer.pressEventCamera = Camera.main;
            s_Pointer.eligibleForClick = true;
            s_Pointer.pointerPress = ExecuteHierarchy(target, s_Pointer, pointerDownHandler) ?? GetEventHandler<IPointerClickHandler>(target);
            s_Pointer.pointerDrag = GetEventHandler<IDragHandler>(target);
        }

        public static void DragTo(Vector2 position)
        {
            if (s_Pointer == null)
            {
                return;
            }
            s_Pointer.delta = position - s_Pointer.position;
            s_Pointer.position = position;
            if (s_Pointer.pointerDrag == null)
            {
                return;
            }
            // The first DragTo call starts a drag at once, while Unity waits until the pointer has
            // moved past the event system's drag threshold.
            if (!s_Pointer.dragging)
            {
                s_Pointer.dragging = true;
                s_Pointer.eligibleForClick = false;
                Execute(s_Pointer.pointerDrag, s_Pointer, beginDragHandler);
            }
            Execute(s_Pointer.pointerDrag, s_Pointer, dragHandler);
        }

        public static void PointerUp()
        {
            PointerEventData p = s_Pointer;
            if (p == null)
            {
                return;
            }
            s_Pointer = null;
            p.delta = Vector2.zero;
            // Unlike Unity, no Drop event is sent on release.
            Execute(p.pointerPress, p, pointerUpHandler);
            if (p.eligibleForClick && p.pointerPress != null && p.pointerPress == GetEventHandler<IPointerClickHandler>(s_Over))
            {
                Execute(p.pointerPress, p, pointerClickHandler);
            }
            if (p.dragging)
            {
                Execute(p.pointerDrag, p, endDragHandler);
            }
        }

        public static bool Click(GameObject target)
        {
            if (target == null || !target.activeInHierarchy || GetEventHandler<IPointerClickHandler>(target) == null)
            {
                return false;
            }
            PointerDown(target, target.transform.position);
            PointerUp();
            return true;
        }

        public static bool Click(string name)
        {
            return Click(GameObject.Find(name));
        }
    }
}
