// Stand-in for the Unity engine's EventSystems: the current EventSystem, pointer event data and the
// pointer/drag handler interfaces; StandIn.Click and StandIn.Drag send the events.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        public bool IsActive() { return isActiveAndEnabled; }
    }

    public class EventSystem : UIBehaviour
    {
        static EventSystem currentSystem;
        internal static GameObject pointerOver;

        public static EventSystem current
        {
            get
            {
                if (!currentSystem) currentSystem = FindObjectOfType<EventSystem>();
                return currentSystem;
            }
            set { currentSystem = value; }
        }

        public bool IsPointerOverGameObject() { return pointerOver; }

        /// <summary>
        /// The pointer id is ignored, so every id gives the same answer, unlike Unity, which checks
        /// that pointer.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId) { return pointerOver; }
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }

        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    // Sends an event to the nearest object, from the target upwards, that has a live handler for it.
    internal static class ExecuteEvents
    {
        /// <summary>
        /// Unlike Unity's ExecuteEvents.Execute, which sends only to the target's own handlers,
        /// this climbs through the parents the way Unity's ExecuteHierarchy does.
        /// </summary>
        internal static void Execute<T>(GameObject target, Action<T> send) where T : IEventSystemHandler
        {
            for (Transform t = target ? target.transform : null; t != null; t = t.parent)
            {
                List<T> handlers = new List<T>();
                foreach (Component c in t.gameObject.GetComponents<Component>())
                    if (c is T h && (!(c is Behaviour b) || b.isActiveAndEnabled)) handlers.Add(h);
                if (handlers.Count == 0) continue;
                foreach (T h in handlers) send(h);
                return;
            }
        }
    }
}
