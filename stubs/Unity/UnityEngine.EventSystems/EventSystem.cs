// Part of the Unity stand-in: uGUI EventSystem and its pointer/submit handlers, as plain state (see README, stubs/).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }

    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }

    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }

    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }

    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    /// <summary>
    /// The last enabled EventSystem is current. There is no raycasting: a host or a test says which
    /// object the pointer is over (<see cref="SetPointerOver"/>), presses it or submits to the
    /// selection, and the object's handlers are called.
    /// </summary>
    public class EventSystem : MonoBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();
        private GameObject pointerOver;

        public static EventSystem current => systems.Count > 0 ? systems[systems.Count - 1] : null;

        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        public bool IsPointerOverGameObject() => pointerOver != null;

        /// <summary>Stand-in: moves the pointer onto <paramref name="target"/> (or off everything with null).</summary>
        public void SetPointerOver(GameObject target)
        {
            if (pointerOver == target)
                return;
            var data = new PointerEventData(this);
            GameObject previous = pointerOver;
            pointerOver = target;
            if (previous != null)
                foreach (var handler in previous.GetComponents<IPointerExitHandler>())
                    handler.OnPointerExit(data);
            if (target != null)
                foreach (var handler in target.GetComponents<IPointerEnterHandler>())
                    handler.OnPointerEnter(data);
        }

        /// <summary>Stand-in: presses the pointer on the object it is over.</summary>
        public void PointerDown()
        {
            if (pointerOver == null)
                return;
            var data = new PointerEventData(this);
            foreach (var handler in pointerOver.GetComponents<IPointerDownHandler>())
                handler.OnPointerDown(data);
        }

        /// <summary>Stand-in: submits to the selected object, as the submit action does.</summary>
        public void Submit()
        {
            if (currentSelectedGameObject == null)
                return;
            var data = new BaseEventData(this);
            foreach (var handler in currentSelectedGameObject.GetComponents<ISubmitHandler>())
                handler.OnSubmit(data);
        }

        private void OnEnable()
        {
            systems.Remove(this);
            systems.Add(this);
        }

        private void OnDisable() => systems.Remove(this);
    }
}
