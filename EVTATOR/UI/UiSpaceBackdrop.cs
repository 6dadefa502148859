/*
 * UI Toolkit element that paints a layered backdrop with Painter2D on each repaint: a gradient, a
 * grid, a staggered dot field, two orbit rings, two crosses and two asteroids. QuietZoneEnd sets,
 * as a fraction of the height, where the lower decorated band starts. Above that line only the
 * gradient and dimmer dots appear, and the other shapes are placed relative to it. Sizes scale
 * with the element's height.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace EVTATOR.UI
{
    /// <summary>
    /// Pelberio backdrop, нарисованный Unity UI Toolkit Painter2D. Нет внешних ассетов,
    /// поэтому первый кадр визуально полон сам по себе, а render-only stars не касаются ECS.
    /// </summary>
    [UxmlElement]
    public partial class UiSpaceBackdrop : VisualElement
    {
        [UxmlAttribute]
        public float QuietZoneEnd
        {
            get => quietZoneEnd;
            set
            {
                // Clamped to 0..1: 0 starts the band at the top edge, and 1 moves its start to the
                // bottom edge.
                quietZoneEnd = Mathf.Clamp01(value);
                MarkDirtyRepaint();
            }
        }

        float quietZoneEnd = 0.55f;

        static readonly Color TopColor = new(0.012f, 0.047f, 0.11f, 1f);
        static readonly Color BottomColor = new(0.006f, 0.025f, 0.065f, 1f);
        static readonly Color GridColor = new(0.59f, 0.81f, 0.86f, 0.025f);
        static readonly Color QuietStarColor = new(0.64f, 0.88f, 0.91f, 0.045f);
        static readonly Color StarColor = new(0.64f, 0.88f, 0.91f, 0.11f);
        static readonly Color OrbitColor = new(0.58f, 0.81f, 0.86f, 0.08f);
        static readonly Color CrossColor = new(0.58f, 0.82f, 0.88f, 0.22f);
        static readonly Color AsteroidFill = new(0.27f, 0.44f, 0.49f, 0.17f);
        static readonly Color AsteroidEdge = new(0.55f, 0.78f, 0.82f, 0.30f);
        const float TwoPi = 2f * Mathf.PI;

        public UiSpaceBackdrop()
        {
            pickingMode = PickingMode.Ignore;
            generateVisualContent += Draw;
        }

        void Draw(MeshGenerationContext context)
        {
            float width = contentRect.width;
            float height = contentRect.height;
            if (width < 1f || height < 1f)
            {
                return;
            }

            Painter2D painter = context.painter2D;
            // The scale is height / 720 limited to 0.65..2: 1080 gives 1.5, 360 gives 0.5 and is
            // raised to 0.65, and 1800 is capped at 2.
            float scale = Mathf.Clamp(height / 720f, 0.65f, 2f);
            // With the default 0.55 and a height of 720, the band starts at y 396, counted down
            // from the top.
            float quietY = height * quietZoneEnd;

            DrawBackground(painter, width, height);
            DrawGrid(painter, width, height, quietY, 125f * scale);
            DrawStars(painter, width, height, quietY, 72f * scale, 1.4f * scale);

            float orbitHeight = height - quietY;
            // For a height of 720, orbitHeight is 324 and the center y is about 648.7. The inner
            // radius is 194.4, so its top at about 454 lies inside the band. The outer radius is
            // about 359.6, so that ring reaches above 396 and is cut there by DrawOrbit.
            Vector2 orbitCenter = new(width * 0.54f, quietY + orbitHeight * 0.78f);
            float orbitRadius = height * 0.27f;
            DrawOrbit(painter, orbitCenter, orbitRadius, quietY, OrbitColor);
            // Multiplying a Color also scales its alpha, so the outer ring is drawn at 0.7 of the
            // inner ring's opacity.
            DrawOrbit(painter, orbitCenter, orbitRadius * 1.85f, quietY, OrbitColor * 0.7f);

            DrawCross(painter, new Vector2(width * 0.22f, quietY + orbitHeight * 0.28f), 5f * scale);
            DrawCross(painter, new Vector2(width * 0.79f, quietY + orbitHeight * 0.72f), 5f * scale);
            DrawAsteroid(painter, new Vector2(width * 0.16f, quietY + orbitHeight * 0.48f), 8f * scale);
            DrawAsteroid(painter, new Vector2(width * 0.86f, quietY + orbitHeight * 0.16f), 5f * scale);
        }

        static void DrawBackground(Painter2D painter, float width, float height)
        {
            painter.fillGradient = FillGradient.MakeLinearGradient(
                TopColor,
                BottomColor,
                Vector2.zero,
                new Vector2(0f, height),
                AddressMode.Clamp);
            painter.BeginPath();
            painter.MoveTo(Vector2.zero);
            painter.LineTo(new Vector2(width, 0f));
            painter.LineTo(new Vector2(width, height));
            painter.LineTo(new Vector2(0f, height));
            painter.ClosePath();
            painter.Fill(FillRule.NonZero);
        }

        static void DrawGrid(Painter2D painter, float width, float height, float startY, float spacing)
        {
            painter.strokeColor = GridColor;
            painter.lineWidth = 1f;
            painter.BeginPath();
            // Vertical lines start half a spacing in from the left. Horizontal lines keep the same
            // half-spacing lattice: rows above startY are skipped, not removed by moving the
            // loop's start.
            for (float x = spacing * 0.5f; x < width; x += spacing)
            {
                painter.MoveTo(new Vector2(x, startY));
                painter.LineTo(new Vector2(x, height));
            }

            for (float y = spacing * 0.5f; y < height; y += spacing)
            {
                if (y >= startY)
                {
                    painter.MoveTo(new Vector2(0f, y));
                    painter.LineTo(new Vector2(width, y));
                }
            }

            painter.Stroke();
        }

        static void DrawStars(Painter2D painter, float width, float height, float quietEndY, float spacing, float size)
        {
            // All dots in a row share one path and one fill, so the color is chosen once from the
            // row's top edge; rows starting above quietEndY use the dim color.
            for (int row = 0; row * spacing < height; row++)
            {
                float top = row * spacing + spacing * 0.45f;
                painter.fillColor = top < quietEndY ? QuietStarColor : StarColor;
                painter.BeginPath();
                for (int column = 0; column * spacing < width; column++)
                {
                    // Even rows are offset by 0.4 spacing and odd rows by 0.8, so neighbouring
                    // rows are staggered.
                    float left = column * spacing + spacing * ((row & 1) == 0 ? 0.4f : 0.8f);
                    painter.MoveTo(new Vector2(left, top));
                    painter.LineTo(new Vector2(left + size, top));
                    painter.LineTo(new Vector2(left + size, top + size));
                    painter.LineTo(new Vector2(left, top + size));
                    painter.ClosePath();
                }
                painter.Fill(FillRule.NonZero);
            }
        }

        static void DrawOrbit(Painter2D painter, Vector2 center, float radius, float startY, Color color)
        {
            painter.strokeColor = color;
            painter.lineWidth = 1f;
            painter.BeginPath();
            bool moved = false;
            const int segments = 96;
            // Running to i == segments repeats the angle-zero point, closing the circle. Any point
            // above startY clears moved, so the next visible point starts a new subpath with
            // MoveTo and no line crosses the hidden part.
            for (int i = 0; i <= segments; i++)
            {
                float a = i * TwoPi / segments;
                Vector2 point = center + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * radius;
                if (point.y < startY)
                {
                    moved = false;
                    continue;
                }

                if (!moved)
                {
                    painter.MoveTo(point);
                    moved = true;
                }
                else
                {
                    painter.LineTo(point);
                }
            }
            painter.Stroke();
        }

        static void DrawCross(Painter2D painter, Vector2 center, float radius)
        {
            painter.strokeColor = CrossColor;
            painter.lineWidth = 1f;
            painter.BeginPath();
            painter.MoveTo(new Vector2(center.x - radius, center.y));
            painter.LineTo(new Vector2(center.x + radius, center.y));
            painter.MoveTo(new Vector2(center.x, center.y - radius));
            painter.LineTo(new Vector2(center.x, center.y + radius));
            painter.Stroke();
        }

        static void DrawAsteroid(Painter2D painter, Vector2 center, float radius)
        {
            painter.fillColor = AsteroidFill;
            painter.strokeColor = AsteroidEdge;
            painter.lineWidth = 1f;
            painter.BeginPath();
            const int points = 8;
            for (int i = 0; i < points; i++)
            {
                float angle = i * TwoPi / points;
                // Points 0, 3 and 6 of the eight sit at 0.78 of the radius, which makes the
                // outline irregular.
                float offset = i % 3 == 0 ? 0.78f : 1f;
                Vector2 point = center + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius * offset;
                if (i == 0)
                {
                    painter.MoveTo(point);
                }
                else
                {
                    painter.LineTo(point);
                }
            }
            painter.ClosePath();
            // The same path is filled and then stroked, so the edge color is drawn over the fill.
            painter.Fill(FillRule.NonZero);
            painter.Stroke();
        }
    }
}
