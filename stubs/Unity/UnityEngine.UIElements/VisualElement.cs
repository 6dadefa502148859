// Part of the Unity stand-in: UI Toolkit element tree, focus, scheduler and queries, without rendering (see README, stubs/).
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum PickingMode { Position, Ignore }

    /// <summary>Base of every element that can hold focus and receive events.</summary>
    public abstract class Focusable : CallbackEventHandler
    {
        public virtual bool focusable { get; set; }
        public int tabIndex { get; set; }
        public virtual FocusController focusController => (this as VisualElement)?.panel?.focusController;

        public virtual void Focus()
        {
            var element = this as VisualElement;
            var controller = focusController;
            if (controller == null || !focusable || element == null || !element.enabledInHierarchy || !element.visible)
                return;
            // Only the stored element changes here, so no FocusOutEvent, BlurEvent, FocusInEvent
            // or FocusEvent is sent, unlike Unity, which dispatches these events on a change of
            // focus.
            controller.SwitchFocus(this);
        }

        public virtual void Blur()
        {
            var controller = focusController;
            if (controller != null && controller.focusedElement == this)
                controller.SwitchFocus(null);
        }
    }

    /// <summary>Keeps the focused element of one panel.</summary>
    public sealed class FocusController
    {
        public Focusable focusedElement { get; private set; }

        internal void SwitchFocus(Focusable element) => focusedElement = element;

        internal void ForgetIfInside(VisualElement removed)
        {
            for (var current = focusedElement as VisualElement; current != null; current = current.parent)
            {
                if (current == removed)
                {
                    focusedElement = null;
                    return;
                }
            }
        }
    }

    public interface IPanel
    {
        VisualElement visualTree { get; }
        FocusController focusController { get; }
    }

    /// <summary>
    /// Stand-in panel: owns a root element and, on each Tick (which the PanelRenderer calls every
    /// frame), runs due scheduled items, sends GeometryChangedEvents for changed layouts and calls
    /// generateVisualContent on elements marked dirty. There is no rendering.
    /// </summary>
    public sealed class Panel : IPanel
    {
        private readonly VisualElement root;
        private readonly List<VisualElement> walk = new List<VisualElement>();

        public Panel() : this(1920f, 1080f) { }

        public Panel(float width, float height)
        {
            focusController = new FocusController();
            root = new VisualElement { name = "panel-root" };
            root.SetLayout(new Rect(0f, 0f, width, height));
            root.AttachTo(this);
        }

        public VisualElement visualTree => root;
        public FocusController focusController { get; }

        /// <summary>Stand-in: the time the panel last ticked, in milliseconds.</summary>
        public long timeMs { get; private set; }

        /// <summary>Stand-in: runs scheduled items due at <paramref name="nowMs"/>, layout events and repaints.</summary>
        public void Tick(long nowMs)
        {
            timeMs = Math.Max(timeMs, nowMs);
            Collect();
            foreach (var element in walk)
                if (element.panel == this)
                    element.RunScheduled(timeMs);
            Collect();
            foreach (var element in walk)
                if (element.panel == this)
                    element.UpdateGeometry();
            Collect();
            foreach (var element in walk)
                if (element.panel == this)
                    element.Repaint();
        }

        private readonly Dictionary<int, VisualElement> captures = new Dictionary<int, VisualElement>();

        internal VisualElement GetCapturingElement(int pointerId)
            => captures.TryGetValue(pointerId, out var element) ? element : null;

        /// <summary>Gives a pointer to an element (or none); the element losing it gets a PointerCaptureOutEvent.</summary>
        internal void SetCapture(int pointerId, VisualElement element)
        {
            VisualElement previous = GetCapturingElement(pointerId);
            if (previous == element)
                return;
            if (element == null) captures.Remove(pointerId);
            else captures[pointerId] = element;
            // Only the element losing the pointer gets an event in this stub, while Unity also
            // sends a PointerCaptureEvent to the element that gains it.
            previous?.SendEvent(PointerCaptureOutEvent.GetPooled());
        }

        internal void ReleaseCapturesInside(VisualElement removed)
        {
            foreach (var pair in new List<KeyValuePair<int, VisualElement>>(captures))
                if (removed.Contains(pair.Value))
                    SetCapture(pair.Key, null);
        }

        private void Collect()
        {
            walk.Clear();
            root.CollectSelfAndDescendants(walk);
        }
    }

    public interface IVisualElementScheduledItem
    {
        /// <summary>
        /// This stub offers only ExecuteLater, while Unity's scheduled item also has Every, Until,
        /// Pause and Resume, so repeating or paused items can't be set up here.
        /// </summary>
        IVisualElementScheduledItem ExecuteLater(long delayMs);
    }

    public interface IVisualElementScheduler
    {
        IVisualElementScheduledItem Execute(Action timerUpdateEvent);
    }

    internal sealed class ScheduledItem : IVisualElementScheduledItem
    {
        private readonly VisualElement element;
        private readonly Action action;
        private long delayMs;
        private long startMs = -1;

        internal ScheduledItem(VisualElement element, Action action)
        {
            this.element = element;
            this.action = action;
        }

        /// <summary>Runs the action once, the given time after the next panel tick that sees it.</summary>
        public IVisualElementScheduledItem ExecuteLater(long delayMs)
        {
            this.delayMs = delayMs;
            startMs = -1;
            element.Schedule(this);
            return this;
        }

        internal void Start() => element.Schedule(this);

        /// <summary>Returns false when the item has run and leaves the schedule.</summary>
        internal bool Run(long nowMs)
        {
            // The first tick after scheduling starts the clock.
            if (startMs < 0)
                startMs = nowMs;
            if (nowMs - startMs < delayMs)
                return true;
            action();
            return false;
        }
    }

    /// <summary>The element tree node: name, classes, style values, children, events and focus.</summary>
    public class VisualElement : Focusable, IVisualElementScheduler
    {
        private readonly List<string> classes = new List<string>();
        private readonly List<VisualElement> children = new List<VisualElement>();
        private readonly List<ScheduledItem> scheduled = new List<ScheduledItem>();
        private Panel ownPanel;
        private Rect storedLayout;
        private bool layoutStored;
        private Rect lastLayout;
        private bool geometryKnown;
        private bool repaintDirty = true;
        private readonly InlineStyle inlineStyle = new InlineStyle();
        private readonly ResolvedStyle resolved;

        public VisualElement()
        {
            resolved = new ResolvedStyle(this);
        }

        public string name { get; set; } = string.Empty;
        public string tooltip { get; set; } = string.Empty;
        public object userData { get; set; }
        public PickingMode pickingMode { get; set; }
        public VisualElement parent { get; private set; }
        public IPanel panel => ownPanel ?? parent?.panel;
        public IStyle style => inlineStyle;
        public IResolvedStyle resolvedStyle => resolved;
        public IVisualElementScheduler schedule => this;
        public virtual VisualElement contentContainer => this;

        public bool visible
        {
            get => resolvedStyle.visibility != Visibility.Hidden;
            set => style.visibility = value ? Visibility.Visible : Visibility.Hidden;
        }

        public bool enabledSelf { get; private set; } = true;
        public bool enabledInHierarchy => enabledSelf && (parent == null || parent.enabledInHierarchy);

        public void SetEnabled(bool value) => enabledSelf = value;

        public Action<MeshGenerationContext> generateVisualContent { get; set; }

        public void MarkDirtyRepaint() => repaintDirty = true;

        // ----- classes -----
        public void AddToClassList(string className)
        {
            if (!string.IsNullOrEmpty(className) && !classes.Contains(className))
                classes.Add(className);
        }

        public void RemoveFromClassList(string className) => classes.Remove(className);

        public void EnableInClassList(string className, bool enable)
        {
            if (enable) AddToClassList(className);
            else RemoveFromClassList(className);
        }

        public bool ClassListContains(string className) => classes.Contains(className);

        // ----- hierarchy -----
        public int childCount => contentContainer == this ? children.Count : contentContainer.childCount;

        public void Add(VisualElement child)
        {
            if (contentContainer != this)
            {
                contentContainer.Add(child);
                return;
            }
            Insert(children.Count, child);
        }

        public void Insert(int index, VisualElement child)
        {
            if (child == null)
                throw new ArgumentNullException(nameof(child));
            if (contentContainer != this)
            {
                contentContainer.Insert(index, child);
                return;
            }
            if (child == this)
                throw new ArgumentException("Cannot add an element to itself.");
            if (child.parent == this && children.IndexOf(child) < index)
                index--;
            child.RemoveFromHierarchy();
            children.Insert(index, child);
            child.parent = this;
            if (panel != null)
                child.SendAttach();
        }

        /// <summary>Adds to this element's own children even when it redirects Add to a content container.</summary>
        internal void AddToHierarchy(VisualElement child)
        {
            child.RemoveFromHierarchy();
            children.Add(child);
            child.parent = this;
            if (panel != null)
                child.SendAttach();
        }

        public void RemoveFromHierarchy() => parent?.RemoveChild(this);

        private void RemoveChild(VisualElement child) => child.Detach();

        /// <summary>
        /// No DetachFromPanelEvent is sent when an element leaves a panel, and SendAttach sends no
        /// AttachToPanelEvent, unlike Unity, which dispatches both to the element and its
        /// descendants.
        /// </summary>
        private void Detach()
        {
            var oldPanel = panel;
            if (oldPanel != null)
            {
                oldPanel.focusController.ForgetIfInside(this);
                (oldPanel as Panel)?.ReleaseCapturesInside(this);
            }
            parent.children.Remove(this);
            parent = null;
        }

        public void Clear()
        {
            if (contentContainer != this)
            {
                contentContainer.Clear();
                return;
            }
            while (children.Count > 0)
                children[children.Count - 1].Detach();
        }

        internal bool Contains(VisualElement child)
        {
            for (var current = child; current != null; current = current.parent)
                if (current == this) return true;
            return false;
        }

        internal IReadOnlyList<VisualElement> HierarchyChildren => children;

        internal void AttachTo(Panel newPanel) => ownPanel = newPanel;

        // An element that joins a panel gets a first GeometryChangedEvent and a repaint on the next tick.
        private void SendAttach()
        {
            var list = new List<VisualElement>();
            CollectSelfAndDescendants(list);
            foreach (var element in list)
            {
                element.geometryKnown = false;
                element.repaintDirty = true;
            }
        }

        internal void CollectSelfAndDescendants(List<VisualElement> list)
        {
            list.Add(this);
            for (int index = 0; index < children.Count; index++)
                children[index].CollectSelfAndDescendants(list);
        }

        // ----- scheduler -----
        IVisualElementScheduledItem IVisualElementScheduler.Execute(Action timerUpdateEvent)
        {
            var item = new ScheduledItem(this, timerUpdateEvent);
            item.Start();
            return item;
        }

        internal void Schedule(ScheduledItem item)
        {
            if (!scheduled.Contains(item))
                scheduled.Add(item);
        }

        internal void RunScheduled(long nowMs)
        {
            if (scheduled.Count == 0)
                return;
            foreach (var item in scheduled.ToArray())
                if (!item.Run(nowMs))
                    scheduled.Remove(item);
        }

        // ----- layout (plain values, no layout engine) -----
        /// <summary>
        /// Stand-in: sets the size and position a layout pass would give this element. Without it an
        /// element takes the size of its parent's content; inline style width/height/left/top win.
        /// </summary>
        public void SetLayout(Rect rect)
        {
            storedLayout = rect;
            layoutStored = true;
        }

        /// <summary>
        /// This is internal here, while Unity's layout is a public read-only property set by its
        /// layout engine, not taken from inline left, top, width and height.
        /// </summary>
        internal Rect layout => new Rect(ResolvePosition(style.left, true), ResolvePosition(style.top, false), resolved.width, resolved.height);

        /// <summary>
        /// Unity takes padding and border out of contentRect, but this stub models neither, so it
        /// is always the full layout size at the origin.
        /// </summary>
        public Rect contentRect => new Rect(0f, 0f, layout.width, layout.height);

        public Rect worldBound
        {
            get
            {
                Rect own = layout;
                if (parent == null)
                    return own;
                Rect parentBound = parent.worldBound;
                return new Rect(parentBound.x + own.x, parentBound.y + own.y, own.width, own.height);
            }
        }

        private float ResolvePosition(StyleLength value, bool horizontal)
        {
            if (value.keyword == StyleKeyword.Undefined)
                return ResolveLength(value.value, horizontal);
            return layoutStored ? (horizontal ? storedLayout.x : storedLayout.y) : 0f;
        }

        internal float ResolveSize(bool horizontal)
        {
            StyleLength value = horizontal ? style.width : style.height;
            if (value.keyword == StyleKeyword.Undefined)
                return ResolveLength(value.value, horizontal);
            if (layoutStored)
                return horizontal ? storedLayout.width : storedLayout.height;
            if (parent != null)
                return horizontal ? parent.resolved.width : parent.resolved.height;
            return 0f;
        }

        private float ResolveLength(Length length, bool horizontal)
        {
            if (length.unit == LengthUnit.Percent)
            {
                float parentSize = parent == null ? 0f : (horizontal ? parent.resolved.width : parent.resolved.height);
                return parentSize * length.value / 100f;
            }
            return length.value;
        }

        internal void UpdateGeometry()
        {
            Rect now = layout;
            if (geometryKnown && now.x == lastLayout.x && now.y == lastLayout.y
                && now.width == lastLayout.width && now.height == lastLayout.height)
                return;
            lastLayout = now;
            geometryKnown = true;
            SendEvent(GeometryChangedEvent.GetPooled());
        }

        internal void Repaint()
        {
            if (!repaintDirty)
                return;
            repaintDirty = false;
            if (generateVisualContent == null)
                return;
            var context = new MeshGenerationContext(this);
            generateVisualContent(context);
            lastPainter = context.painter2D;
        }

        internal Painter2D lastPainter;

        /// <summary>Stand-in: the path the last repaint drew through painter2D (null before the first repaint).</summary>
        public Painter2D lastPaint => lastPainter;

        // ----- events -----
        public void SendEvent(EventBase evt) => EventDispatch.Dispatch(this, evt);
    }

    /// <summary>Element queries: Q and Query over the element and its descendants, in tree order.</summary>
    public static class UQueryExtensions
    {
        public static T Q<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement
        {
            T found = null;
            Find(e, name, className, element =>
            {
                if (element is T typed) { found = typed; return true; }
                return false;
            });
            return found;
        }

        public static UQueryBuilder<T> Query<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement
            => new UQueryBuilder<T>(e, name, className);

        internal static bool Find(VisualElement element, string name, string className, Func<VisualElement, bool> visit)
        {
            if ((string.IsNullOrEmpty(name) || element.name == name)
                && (string.IsNullOrEmpty(className) || element.ClassListContains(className))
                && visit(element))
                return true;
            var children = element.HierarchyChildren;
            for (int index = 0; index < children.Count; index++)
                if (Find(children[index], name, className, visit))
                    return true;
            return false;
        }
    }

    public struct UQueryBuilder<T> where T : VisualElement
    {
        private readonly VisualElement root;
        private readonly string name;
        private readonly string className;

        internal UQueryBuilder(VisualElement root, string name, string className)
        {
            this.root = root;
            this.name = name;
            this.className = className;
        }

        public void ToList(List<T> results)
        {
            if (root == null)
                return;
            UQueryExtensions.Find(root, name, className, element =>
            {
                if (element is T typed) results.Add(typed);
                return false;
            });
        }
    }
}
