// Part of the Unity stand-in: UI Toolkit vector drawing recorded as plain shapes, without rendering (see README, stubs/).
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum FillRule { NonZero }

    public enum AddressMode { Clamp }

    /// <summary>A linear gradient between two colours from start to end (plain values).</summary>
    public struct FillGradient
    {
        public Color startColor;
        public Color endColor;
        public Vector2 start;
        public Vector2 end;
        public AddressMode addressMode;

        public static FillGradient MakeLinearGradient(Color startColor, Color endColor, Vector2 start, Vector2 end, AddressMode addressMode = AddressMode.Clamp)
            => new FillGradient { startColor = startColor, endColor = endColor, start = start, end = end, addressMode = addressMode };
    }

    public sealed class MeshGenerationContext
    {
        internal MeshGenerationContext(VisualElement element)
        {
            painter2D = new Painter2D();
        }

        public Painter2D painter2D { get; }
    }

    /// <summary>
    /// Records the paths that Stroke and Fill would draw, with the stroke/fill settings at that time
    /// (stand-in: read them through <see cref="shapes"/>).
    /// </summary>
    public sealed class Painter2D
    {
        public sealed class Shape
        {
            public Vector2[] points;
            public bool closed;
            public bool filled;
            public float lineWidth;
            public Color color;
            public FillGradient? gradient;
        }

        private readonly List<Vector2> path = new List<Vector2>();
        private bool closed;
        private FillGradient? gradient;

        public float lineWidth { get; set; } = 1f;
        public Color strokeColor { get; set; } = new Color(0f, 0f, 0f, 1f);
        public Color fillColor { get; set; } = new Color(1f, 1f, 1f, 1f);

        public FillGradient fillGradient
        {
            get => gradient ?? default;
            set => gradient = value;
        }

        /// <summary>Stand-in: the shapes stroked or filled so far.</summary>
        public List<Shape> shapes { get; } = new List<Shape>();

        public void BeginPath()
        {
            path.Clear();
            closed = false;
        }

        public void MoveTo(Vector2 pos) => path.Add(pos);

        public void LineTo(Vector2 pos) => path.Add(pos);

        public void ClosePath() => closed = true;

        public void Stroke()
            => shapes.Add(new Shape { points = path.ToArray(), closed = closed, filled = false, lineWidth = lineWidth, color = strokeColor });

        public void Fill(FillRule fillRule = FillRule.NonZero)
            => shapes.Add(new Shape { points = path.ToArray(), closed = true, filled = true, color = fillColor, gradient = gradient });
    }
}
