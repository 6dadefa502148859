/*
 * Draws a half-ring progress gauge in UI Toolkit: a dark full-length track with a colored arc over
 * it whose length follows Value from 0 to 1. Setting Value or FillColor marks the element for
 * repaint, and Draw rebuilds both arcs through Painter2D.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace EVTATOR.UI
{
    public sealed class SemicircleProgressElement : VisualElement
    {
        private const int SegmentCount = 48;
        private float value;
        private Color fillColor = new(0f, 0.78f, 1f, 1f);

        public SemicircleProgressElement()
        {
            // Ignoring picking lets pointer events pass to the elements beneath the gauge.
            pickingMode = PickingMode.Ignore;
            generateVisualContent += Draw;
        }

        public float Value
        {
            get => value;
            set
            {
                // Out-of-range values are clamped to 0..1 before the repaint.
                this.value = Mathf.Clamp01(value);
                MarkDirtyRepaint();
            }
        }

        public Color FillColor
        {
            get => fillColor;
            set
            {
                fillColor = value;
                MarkDirtyRepaint();
            }
        }

        private void Draw(MeshGenerationContext context)
        {
            var width = contentRect.width;
            var height = contentRect.height;
            // Content smaller than 2 pixels in either direction draws nothing.
            if (width < 2f || height < 2f)
            {
                return;
            }

            // For a 200x120 content rect: stroke = clamp(9, 4, 10) = 9, radius = min(92, 111) =
            // 92, center = (100, 115.5), so the arc rests on the bottom edge with its stroke kept
            // inside the rect.
            var stroke = Mathf.Clamp(Mathf.Min(width, height) * 0.075f, 4f, 10f);
            var radius = Mathf.Min(width * 0.46f, height - stroke);
            var center = new Vector2(width * 0.5f, height - stroke * 0.5f);
            var painter = context.painter2D;
            StrokeArc(
                painter,
                center,
                radius,
                1f,
                new Color(0.08f, 0.13f, 0.22f, 1f),
                stroke);
            if (value > 0f)
            {
                StrokeArc(painter, center, radius, value, fillColor, stroke);
            }
        }

        private static void StrokeArc(
            Painter2D painter,
            Vector2 center,
            float radius,
            float fill,
            Color color,
            float width)
        {
            // Uses at least one segment. A fill of 0.3 gives ceil(14.4) = 15 segments, and the
            // last point's fraction is capped at 0.3, so the arc ends exactly at the fill.
            var segments = Mathf.Max(1, Mathf.CeilToInt(SegmentCount * fill));
            painter.strokeColor = color;
            painter.lineWidth = width;
            painter.BeginPath();
            for (var index = 0; index <= segments; index++)
            {
                var angleFraction = Mathf.Min(fill, index / (float)SegmentCount);
                // Angles run from π to 2π; with UI y pointing down, this traces the upper half
                // from left to right.
                var angle = Mathf.PI + Mathf.PI * angleFraction;
                var point = center +
                            new Vector2(
                                Mathf.Cos(angle),
                                Mathf.Sin(angle)) * radius;
                if (index == 0)
                {
                    painter.MoveTo(point);
                }
                else
                {
                    painter.LineTo(point);
                }
            }

            painter.Stroke();
        }
    }
}
