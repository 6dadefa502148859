// Part of the Unity stand-in: UI Toolkit inline style values and the resolved style read from them (see README, stubs/).
using System;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// Only three keywords exist in this stub; Unity's StyleKeyword also has None and Initial.
    /// </summary>
    public enum StyleKeyword { Undefined, Null, Auto }

    public enum LengthUnit { Pixel, Percent }

    public enum DisplayStyle { Flex, None }

    public enum Visibility { Visible, Hidden }

    public struct Length
    {
        public Length(float value) : this(value, LengthUnit.Pixel) { }

        public Length(float value, LengthUnit unit)
        {
            this.value = value;
            this.unit = unit;
        }

        public float value { get; set; }
        public LengthUnit unit { get; set; }

        public static Length Percent(float value) => new Length(value, LengthUnit.Percent);

        public static implicit operator Length(float value) => new Length(value);
    }

    /// <summary>A style value that is either a keyword or a length; an unset value is StyleKeyword.Null.</summary>
    public struct StyleLength
    {
        public StyleLength(Length value) { this.value = value; keyword = StyleKeyword.Undefined; }
        public StyleLength(StyleKeyword keyword) { value = default; this.keyword = keyword; }

        public Length value { get; set; }
        public StyleKeyword keyword { get; set; }

        public static implicit operator StyleLength(Length value) => new StyleLength(value);
        public static implicit operator StyleLength(float value) => new StyleLength(value);
        public static implicit operator StyleLength(StyleKeyword keyword) => new StyleLength(keyword);
    }

    public struct StyleFloat
    {
        public StyleFloat(float value) { this.value = value; keyword = StyleKeyword.Undefined; }
        public StyleFloat(StyleKeyword keyword) { value = 0f; this.keyword = keyword; }

        public float value { get; set; }
        public StyleKeyword keyword { get; set; }

        public static implicit operator StyleFloat(float value) => new StyleFloat(value);
        public static implicit operator StyleFloat(StyleKeyword keyword) => new StyleFloat(keyword);
    }

    public struct StyleColor
    {
        public StyleColor(Color value) { this.value = value; keyword = StyleKeyword.Undefined; }
        public StyleColor(StyleKeyword keyword) { value = default; this.keyword = keyword; }

        public Color value { get; set; }
        public StyleKeyword keyword { get; set; }

        public static implicit operator StyleColor(Color value) => new StyleColor(value);
        public static implicit operator StyleColor(StyleKeyword keyword) => new StyleColor(keyword);
    }

    public struct StyleEnum<T> where T : struct, IConvertible
    {
        public StyleEnum(T value) { this.value = value; keyword = StyleKeyword.Undefined; }
        public StyleEnum(StyleKeyword keyword) { value = default; this.keyword = keyword; }

        public T value { get; set; }
        public StyleKeyword keyword { get; set; }

        public static implicit operator StyleEnum<T>(T value) => new StyleEnum<T>(value);
        public static implicit operator StyleEnum<T>(StyleKeyword keyword) => new StyleEnum<T>(keyword);
    }

    /// <summary>The inline style of an element: values set in code or in a UXML style attribute.</summary>
    public interface IStyle
    {
        /// <summary>
        /// This stub's inline style has only these ten properties; Unity's IStyle has many more,
        /// such as right, margins, padding and position.
        /// </summary>
        StyleLength width { get; set; }
        StyleLength height { get; set; }
        StyleLength left { get; set; }
        StyleLength top { get; set; }
        StyleLength bottom { get; set; }
        StyleFloat opacity { get; set; }
        StyleFloat flexGrow { get; set; }
        StyleEnum<DisplayStyle> display { get; set; }
        StyleEnum<Visibility> visibility { get; set; }
        StyleColor color { get; set; }
    }

    internal sealed class InlineStyle : IStyle
    {
        public StyleLength width { get; set; } = StyleKeyword.Null;
        public StyleLength height { get; set; } = StyleKeyword.Null;
        public StyleLength left { get; set; } = StyleKeyword.Null;
        public StyleLength top { get; set; } = StyleKeyword.Null;
        public StyleLength bottom { get; set; } = StyleKeyword.Null;
        public StyleFloat opacity { get; set; } = StyleKeyword.Null;
        public StyleFloat flexGrow { get; set; } = StyleKeyword.Null;
        public StyleEnum<DisplayStyle> display { get; set; } = StyleKeyword.Null;
        public StyleEnum<Visibility> visibility { get; set; } = StyleKeyword.Null;
        public StyleColor color { get; set; } = StyleKeyword.Null;
    }

    /// <summary>The values an element ends up with: inline style where set, else the defaults (no USS).</summary>
    public interface IResolvedStyle
    {
        /// <summary>
        /// Unity's resolved style also reports left, top, opacity, colours and many other values;
        /// this stub gives only these four.
        /// </summary>
        float width { get; }
        float height { get; }
        DisplayStyle display { get; }
        Visibility visibility { get; }
    }

    internal sealed class ResolvedStyle : IResolvedStyle
    {
        private readonly VisualElement owner;

        internal ResolvedStyle(VisualElement owner) => this.owner = owner;

        public float width => owner.ResolveSize(true);
        public float height => owner.ResolveSize(false);
        public DisplayStyle display => owner.style.display.keyword == StyleKeyword.Undefined ? owner.style.display.value : DisplayStyle.Flex;

        // Visibility is inherited: a hidden ancestor hides its descendants unless they set their own.
        public Visibility visibility
        {
            get
            {
                for (var current = owner; current != null; current = current.parent)
                    if (current.style.visibility.keyword == StyleKeyword.Undefined)
                        return current.style.visibility.value;
                return Visibility.Visible;
            }
        }
    }
}
