/*
 * Draws concentric guide rings and straight link segments as a non-interactive overlay. SetLinks
 * replaces the stored links, recomputes evenly spaced ring radii around a center and requests a
 * repaint. Draw then strokes the rings, then plain links, then highlighted links, so highlighted
 * ones sit on top.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace EVTATOR.UI
{
    public sealed class ShipTreeLinksElement : VisualElement
    {
        public readonly struct Link
        {
            public readonly Vector2 From;
            public readonly Vector2 To;
            public readonly bool Highlighted;
            public Link(Vector2 from, Vector2 to, bool highlighted) { From = from; To = to; Highlighted = highlighted; }
        }

        private Vector2 center;
        private readonly List<Link> links = new List<Link>();
        private readonly List<float> rings = new List<float>();

        public ShipTreeLinksElement()
        {
            // Pointer picking skips this element, so clicks reach elements beneath it.
            pickingMode = PickingMode.Ignore;
            generateVisualContent += Draw;
        }

        public void SetLinks(IReadOnlyList<Link> values, Vector2 ringCenter, float outerRadius, int ringCount)
        {
            links.Clear();
            if (values != null) links.AddRange(values);
            rings.Clear();
            center = ringCenter;
            // Radii are evenly spaced up to outerRadius: 300 with ringCount 3 gives 100, 200 and
            // 300; a ringCount of zero or less adds no rings.
            for (var ring = 1; ring <= ringCount; ring++) rings.Add(outerRadius * ring / ringCount);
            MarkDirtyRepaint();
        }

        private void Draw(MeshGenerationContext context)
        {
            var painter = context.painter2D;
            painter.lineWidth = 1f;
            painter.strokeColor = new Color(0.17f, 0.49f, 0.62f, 0.25f);
            // Each ring is 64 straight segments; index runs to 64 inclusive so the last point
            // returns to the first and closes the circle.
            foreach (var radius in rings) { painter.BeginPath(); for (var index = 0; index <= 64; index++) { var a = Mathf.PI * 2f * index / 64f; var p = center + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * radius; if (index == 0) painter.MoveTo(p); else painter.LineTo(p); } painter.Stroke(); }
            // Pass 0 strokes plain links and pass 1 highlighted ones, so highlighted links are
            // drawn later and appear above.
            for (var pass = 0; pass < 2; pass++)
            {
                var highlighted = pass == 1;
                painter.lineWidth = highlighted ? 2.5f : 1.3f;
                painter.strokeColor = highlighted ? new Color(0.29f, 0.88f, 1f, 0.9f) : new Color(0.17f, 0.53f, 0.69f, 0.27f);
                foreach (var link in links) { if (link.Highlighted != highlighted) continue; painter.BeginPath(); painter.MoveTo(link.From); painter.LineTo(link.To); painter.Stroke(); }
            }
        }
    }
}
