// Stand-in for the engine's UI toolkit (UnityEngine.UIElements): just the members that src/ uses; not the real one.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum PickingMode { Position, Ignore }
    public enum DisplayStyle { Flex, None }
    public enum FlexDirection { Column, Row }
    public enum Align { Auto, Center }

    /// <summary>Inline style as plain fields.</summary>
    public sealed class Style
    {
        public float flexGrow, flexShrink = 1f, opacity = 1f, marginBottom;
        public float paddingLeft, paddingRight, paddingTop, paddingBottom;
        public float borderLeftWidth, borderRightWidth, borderTopWidth, borderBottomWidth;
        public Color backgroundColor;
        public FlexDirection flexDirection;
        public Align alignItems;
        public DisplayStyle display;
    }

    /// <summary>The panel that draws a screen's tree; its root is the screen's root element.</summary>
    public sealed class Panel
    {
        public readonly VisualElement visualTree = new VisualElement();

        public Panel() => visualTree.ownPanel = this;
    }

    public sealed class ScheduledItem
    {
        public readonly Action action;
        public long intervalMs;

        internal ScheduledItem(Action action) => this.action = action;

        public ScheduledItem Every(long ms) { intervalMs = ms; return this; }
    }

    public sealed class Scheduler
    {
        public readonly List<ScheduledItem> items = new List<ScheduledItem>();

        /// <summary>
        /// Every only stores the interval, and Run calls every item each time without removing any.
        /// In Unity, an item executed without Every runs once, and Every makes it repeat at that
        /// interval.
        /// </summary>
        public ScheduledItem Execute(Action action)
        {
            var item = new ScheduledItem(action);
            items.Add(item);
            return item;
        }

        /// <summary>One update of the panel: runs every scheduled item once.</summary>
        public void Run() { foreach (ScheduledItem i in items.ToArray()) i.action(); }
    }

    public class VisualElement
    {
        private readonly List<VisualElement> _children = new List<VisualElement>();
        private readonly List<string> _classes = new List<string>();
        private readonly List<(Type Type, Action<EventBase> Call)> _callbacks = new List<(Type, Action<EventBase>)>();
        internal Panel ownPanel;

        public string name;
        public readonly Style style = new Style();
        public readonly Scheduler schedule = new Scheduler();
        public PickingMode pickingMode;
        public VisualElement parent { get; private set; }
        public bool enabledSelf { get; private set; } = true;
        public Panel panel => ownPanel ?? parent?.panel;
        public IReadOnlyList<VisualElement> Children => _children;

        public void Add(VisualElement child) => Insert(_children.Count, child);

        public void Insert(int index, VisualElement child)
        {
            child.parent?._children.Remove(child);
            _children.Insert(index, child);
            child.parent = this;
        }

        public int IndexOf(VisualElement child) => _children.IndexOf(child);

        public void Clear()
        {
            foreach (VisualElement c in _children) c.parent = null;
            _children.Clear();
        }

        public void AddToClassList(string c) { if (!_classes.Contains(c)) _classes.Add(c); }
        public void RemoveFromClassList(string c) => _classes.Remove(c);
        public bool ClassListContains(string c) => _classes.Contains(c);
        public void SetEnabled(bool value) => enabledSelf = value;

        /// <summary>The first element of type T, this one or a descendant, that has the name and
        /// the class given (null matches any).</summary>
        public T Q<T>(string name = null, string className = null) where T : VisualElement
        {
            if (this is T t && (name == null || this.name == name) && (className == null || ClassListContains(className)))
                return t;
            foreach (VisualElement c in _children)
            {
                T found = c.Q<T>(name, className);
                if (found != null) return found;
            }
            return null;
        }

        public void RegisterCallback<T>(Action<T> callback) where T : EventBase =>
            _callbacks.Add((typeof(T), e => callback((T)e)));

        /// <summary>Runs this element's callbacks for the event, then its parents' until one stops it.</summary>
        public void SendEvent(EventBase e)
        {
            // Callbacks run at once, from the target up through its parents, and only for the
            // exact event type. Unity also has a trickle-down phase that runs from the root down
            // to the target before this bubbling.
            for (VisualElement el = this; el != null && !e.isPropagationStopped; el = el.parent)
                foreach ((Type type, Action<EventBase> call) in el._callbacks.ToArray())
                    if (type == e.GetType()) call(e);
        }
    }

    public class Label : VisualElement
    {
        public string text;

        public Label(string text = "") => this.text = text;
    }

    public class Button : VisualElement
    {
        public string text;

        public event Action clicked;

        public Button() => RegisterCallback<ClickEvent>(_ => { if (enabledSelf) clicked?.Invoke(); });
    }

    public abstract class EventBase
    {
        public bool isPropagationStopped { get; private set; }

        public void StopPropagation() => isPropagationStopped = true;
    }

    public sealed class ClickEvent : EventBase
    {
        public bool shiftKey;
    }

    public sealed class PointerEnterEvent : EventBase { }
    public sealed class PointerLeaveEvent : EventBase { }

    /// <summary>Records the paths it fills and strokes, with their colours.</summary>
    public sealed class Painter2D
    {
        private readonly List<Vector2> _path = new List<Vector2>();

        public Color fillColor, strokeColor;
        public float lineWidth;
        public readonly List<(bool Filled, Color Colour, Vector2[] Path)> drawn = new List<(bool, Color, Vector2[])>();

        public void BeginPath() => _path.Clear();
        public void MoveTo(Vector2 p) => _path.Add(p);
        public void LineTo(Vector2 p) => _path.Add(p);
        public void ClosePath() { if (_path.Count > 0) _path.Add(_path[0]); }
        public void Fill() => drawn.Add((true, fillColor, _path.ToArray()));
        public void Stroke() => drawn.Add((false, strokeColor, _path.ToArray()));
    }
}
