// Part of the Unity stand-in: UI Toolkit controls with their values and change events, without rendering (see README, stubs/).
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public class TextElement : VisualElement
    {
        public virtual string text { get; set; } = string.Empty;
    }

    public class Label : TextElement
    {
        public Label() { }
        public Label(string text) { this.text = text; }
    }

    /// <summary>A button: a ClickEvent or NavigationSubmitEvent reaching it while enabled raises clicked.</summary>
    public class Button : TextElement
    {
        public Button() : this(null) { }

        public Button(Action clickEvent)
        {
            focusable = true;
            if (clickEvent != null)
                clicked += clickEvent;
        }

        public event Action clicked;

        internal override void ExecuteDefaultAction(EventBase evt)
        {
            // Only a ClickEvent or NavigationSubmitEvent clicks this stub, so sending
            // PointerDownEvent and PointerUpEvent alone does not raise clicked, unlike Unity,
            // whose Button clicks through its Clickable manipulator on pointer down and up.
            if (evt is ClickEvent || evt is NavigationSubmitEvent)
                clicked?.Invoke();
        }
    }

    /// <summary>A field holding a value; setting a different value sends ChangeEvent&lt;T&gt; to the field.</summary>
    public abstract class BaseField<TValueType> : VisualElement, INotifyValueChanged<TValueType>
    {
        private TValueType currentValue;

        protected BaseField() { focusable = true; }

        public string label { get; set; }

        public virtual TValueType value
        {
            get => currentValue;
            set
            {
                if (EqualityComparer<TValueType>.Default.Equals(currentValue, value))
                    return;
                TValueType previous = currentValue;
                SetValueWithoutNotify(value);
                if (EqualityComparer<TValueType>.Default.Equals(previous, currentValue))
                    return;
                // The ChangeEvent is sent even when the field is in no panel, unlike Unity's
                // BaseField, which then only stores the value without sending an event.
                SendEvent(ChangeEvent<TValueType>.GetPooled(previous, currentValue));
            }
        }

        public virtual void SetValueWithoutNotify(TValueType newValue) => currentValue = newValue;
    }

    public interface ITextEdition
    {
        string placeholder { get; set; }
    }

    public class TextField : BaseField<string>
    {
        private sealed class Edition : ITextEdition
        {
            public string placeholder { get; set; } = string.Empty;
        }

        public TextField() { SetValueWithoutNotify(string.Empty); }

        public ITextEdition textEdition { get; } = new Edition();

        public override void SetValueWithoutNotify(string newValue) => base.SetValueWithoutNotify(newValue ?? string.Empty);
    }

    /// <summary>A check box: a click or submit flips its value.</summary>
    public class Toggle : BaseField<bool>
    {
        internal override void ExecuteDefaultAction(EventBase evt)
        {
            if (evt is ClickEvent || evt is NavigationSubmitEvent)
                value = !value;
        }
    }

    /// <summary>A float slider; its value stays between lowValue and highValue.</summary>
    public class Slider : BaseField<float>
    {
        private float low;
        private float high = 10f;

        public float lowValue
        {
            get => low;
            set { low = value; SetValueWithoutNotify(this.value); }
        }

        public float highValue
        {
            get => high;
            set { high = value; SetValueWithoutNotify(this.value); }
        }

        public override void SetValueWithoutNotify(float newValue)
            => base.SetValueWithoutNotify(Mathf.Clamp(newValue, Math.Min(low, high), Math.Max(low, high)));
    }

    /// <summary>A drop-down over a list of strings; index is the value's place in choices.</summary>
    public class DropdownField : BaseField<string>
    {
        public List<string> choices { get; set; } = new List<string>();

        public int index
        {
            get => choices == null || value == null ? -1 : choices.IndexOf(value);
            set => this.value = choices != null && value >= 0 && value < choices.Count ? choices[value] : null;
        }
    }

    public class ProgressBar : VisualElement
    {
        private float current;

        public float lowValue { get; set; }
        public float highValue { get; set; } = 100f;

        public float value
        {
            get => current;
            set
            {
                if (current.Equals(value))
                    return;
                float previous = current;
                current = value;
                // As with BaseField here, the event goes out even without a panel, unlike Unity's
                // progress bar, which then only stores the value.
                SendEvent(ChangeEvent<float>.GetPooled(previous, current));
            }
        }
    }

    /// <summary>A scroll view: children go into its content container inside the viewport; scrollOffset is plain state.</summary>
    public class ScrollView : VisualElement
    {
        private readonly VisualElement content;

        public ScrollView()
        {
            contentViewport = new VisualElement { name = "unity-content-viewport" };
            content = new VisualElement { name = "unity-content-container" };
            AddToHierarchy(contentViewport);
            contentViewport.AddToHierarchy(content);
        }

        public VisualElement contentViewport { get; }
        public override VisualElement contentContainer => content;
        public Vector2 scrollOffset { get; set; }
    }

    public class Image : VisualElement
    {
        public Sprite sprite { get; set; }
        public ScaleMode scaleMode { get; set; } = ScaleMode.ScaleToFit;
        public Color tintColor { get; set; } = new Color(1f, 1f, 1f, 1f);
    }
}
