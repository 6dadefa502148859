// Part of the Unity stand-in: UI Toolkit events, callbacks, propagation and pointer capture (see README, stubs/).
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum TrickleDown { NoTrickleDown, TrickleDown }

    public delegate void EventCallback<in TEventType>(TEventType evt);

    public interface IEventHandler
    {
        void SendEvent(EventBase e);
    }

    /// <summary>Holds an element's callbacks per event type and phase.</summary>
    public abstract class CallbackEventHandler : IEventHandler
    {
        private struct Entry
        {
            public Type type;
            public Delegate original;
            public Action<EventBase> invoke;
            public TrickleDown phase;
        }

        private readonly List<Entry> callbacks = new List<Entry>();

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
        {
            if (callback == null)
                throw new ArgumentNullException(nameof(callback));
            foreach (var entry in callbacks)
                if (entry.type == typeof(TEventType) && entry.phase == useTrickleDown && Equals(entry.original, callback))
                    return;
            callbacks.Add(new Entry
            {
                type = typeof(TEventType),
                original = callback,
                invoke = evt => callback((TEventType)evt),
                phase = useTrickleDown,
            });
        }

        public void UnregisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
        {
            for (int index = 0; index < callbacks.Count; index++)
            {
                var entry = callbacks[index];
                if (entry.type == typeof(TEventType) && entry.phase == useTrickleDown && Equals(entry.original, callback))
                {
                    callbacks.RemoveAt(index);
                    return;
                }
            }
        }

        /// <summary>
        /// The event is dispatched at once whether or not the element belongs to a panel, unlike
        /// Unity, where an element outside a panel receives no event from SendEvent.
        /// </summary>
        void IEventHandler.SendEvent(EventBase e) => EventDispatch.Dispatch((VisualElement)this, e);

        /// <summary>Runs this handler's callbacks of the event's type for one phase.</summary>
        internal void Invoke(EventBase evt, TrickleDown phase)
        {
            if (callbacks.Count == 0)
                return;
            Type type = evt.GetType();
            foreach (var entry in callbacks.ToArray())
            {
                if (entry.type != type || entry.phase != phase)
                    continue;
                entry.invoke(evt);
                if (evt.isImmediatePropagationStopped)
                    return;
            }
        }

        /// <summary>What the control itself does with an event at its target (a Button clicks, a Toggle flips).</summary>
        internal virtual void ExecuteDefaultAction(EventBase evt) { }
    }

    internal static class EventDispatch
    {
        internal static void Dispatch(VisualElement target, EventBase evt)
        {
            if (evt == null)
                throw new ArgumentNullException(nameof(evt));
            // A captured pointer sends its pointer events to the capturing element.
            if (evt is IPointerEvent pointer && target.panel is Panel panel
                && panel.GetCapturingElement(pointer.pointerId) is VisualElement capturing)
                target = capturing;
            evt.target = target;

            var path = new List<VisualElement>();
            for (var current = target.parent; current != null; current = current.parent)
                path.Add(current);

            if (evt.tricklesDown)
            {
                for (int index = path.Count - 1; index >= 0 && !evt.isPropagationStopped; index--)
                    InvokeOn(path[index], evt, TrickleDown.TrickleDown);
            }
            if (!evt.isPropagationStopped)
            {
                InvokeOn(target, evt, TrickleDown.TrickleDown);
                if (!evt.isImmediatePropagationStopped)
                    InvokeOn(target, evt, TrickleDown.NoTrickleDown);
            }
            if (evt.bubbles)
            {
                for (int index = 0; index < path.Count && !evt.isPropagationStopped; index++)
                    InvokeOn(path[index], evt, TrickleDown.NoTrickleDown);
            }
            evt.currentTarget = target;
            // StopPropagation or StopImmediatePropagation also cancels the default action here, so
            // a stopped ClickEvent does not click a Button or flip a Toggle; in Unity, stopping
            // propagation leaves the default action to run, and this stub has no PreventDefault to
            // cancel it.
            if (!evt.isPropagationStopped && (!evt.skipsDisabledElements || target.enabledInHierarchy))
                target.ExecuteDefaultAction(evt);
            evt.currentTarget = null;
        }

        private static void InvokeOn(VisualElement element, EventBase evt, TrickleDown phase)
        {
            // Input events are not delivered to disabled elements.
            if (evt.skipsDisabledElements && !element.enabledInHierarchy)
                return;
            evt.currentTarget = element;
            element.Invoke(evt, phase);
        }
    }

    public abstract class EventBase : IDisposable
    {
        public IEventHandler target { get; set; }
        public IEventHandler currentTarget { get; internal set; }
        public bool isPropagationStopped { get; private set; }
        public bool isImmediatePropagationStopped { get; private set; }
        public virtual bool bubbles => true;
        public virtual bool tricklesDown => true;
        internal virtual bool skipsDisabledElements => true;

        public void StopPropagation() => isPropagationStopped = true;

        public void StopImmediatePropagation()
        {
            isPropagationStopped = true;
            isImmediatePropagationStopped = true;
        }

        public void Dispose() { }
    }

    /// <summary>Events are plain objects; GetPooled makes a fresh one.</summary>
    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new()
    {
        public static T GetPooled() => new T();
    }

    public interface IPointerEvent
    {
        int pointerId { get; }
        Vector3 position { get; }
        int button { get; }
    }

    public abstract class PointerEventBase<T> : EventBase<T>, IPointerEvent where T : PointerEventBase<T>, new()
    {
        public int pointerId { get; protected set; }
        public Vector3 position { get; protected set; }
        public int button { get; protected set; } = -1;

        /// <summary>Makes a pointer event at a panel position for a pointer and button (0 is the primary button).</summary>
        public static T GetPooled(Vector3 position, int pointerId = 0, int button = 0)
        {
            T evt = GetPooled();
            evt.position = position;
            evt.pointerId = pointerId;
            evt.button = button;
            return evt;
        }
    }

    public sealed class PointerDownEvent : PointerEventBase<PointerDownEvent> { }
    public sealed class PointerUpEvent : PointerEventBase<PointerUpEvent> { }
    public sealed class PointerMoveEvent : PointerEventBase<PointerMoveEvent> { }
    public sealed class ClickEvent : PointerEventBase<ClickEvent> { }

    public sealed class PointerEnterEvent : PointerEventBase<PointerEnterEvent>
    {
        public override bool bubbles => false;
        public override bool tricklesDown => false;
    }

    public sealed class PointerLeaveEvent : PointerEventBase<PointerLeaveEvent>
    {
        public override bool bubbles => false;
        public override bool tricklesDown => false;
    }

    public sealed class PointerCaptureOutEvent : EventBase<PointerCaptureOutEvent>
    {
        internal override bool skipsDisabledElements => false;
    }

    /// <summary>Pointer capture: while an element holds a pointer, that pointer's events go to it.</summary>
    public static class PointerCaptureHelper
    {
        public static void CapturePointer(this IEventHandler handler, int pointerId)
        {
            if (handler is VisualElement element && element.panel is Panel panel)
                panel.SetCapture(pointerId, element);
        }

        public static void ReleasePointer(this IEventHandler handler, int pointerId)
        {
            if (handler is VisualElement element && element.panel is Panel panel && panel.GetCapturingElement(pointerId) == element)
                panel.SetCapture(pointerId, null);
        }
    }

    public sealed class KeyDownEvent : EventBase<KeyDownEvent> { }

    public sealed class NavigationSubmitEvent : EventBase<NavigationSubmitEvent> { }

    public sealed class NavigationCancelEvent : EventBase<NavigationCancelEvent> { }

    public sealed class NavigationMoveEvent : EventBase<NavigationMoveEvent> { }

    public sealed class GeometryChangedEvent : EventBase<GeometryChangedEvent>
    {
        public override bool bubbles => false;
        public override bool tricklesDown => false;
        internal override bool skipsDisabledElements => false;
    }

    public sealed class ChangeEvent<T> : EventBase<ChangeEvent<T>>
    {
        public T newValue { get; private set; }
        internal override bool skipsDisabledElements => false;

        public static ChangeEvent<T> GetPooled(T previousValue, T newValue)
        {
            // The previous value is dropped: this stub's ChangeEvent has no previousValue, unlike
            // Unity's, which keeps both values.
            var evt = GetPooled();
            evt.newValue = newValue;
            return evt;
        }
    }

    public interface INotifyValueChanged<T>
    {
        T value { get; set; }
        void SetValueWithoutNotify(T newValue);
    }

    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (control is CallbackEventHandler handler)
            {
                handler.RegisterCallback(callback);
                return true;
            }
            return false;
        }

        public static bool UnregisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (control is CallbackEventHandler handler)
            {
                handler.UnregisterCallback(callback);
                return true;
            }
            return false;
        }
    }
}
