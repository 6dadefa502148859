/*
 * UI Toolkit element that fills its content rectangle with a vertical two-color gradient, from the
 * top color at the upper edge to the bottom color at the lower edge. Setting either color forces
 * it opaque and requests a repaint, and each repaint runs DrawGradient.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace EVTATOR.UI
{
    /// <summary>
    /// Два цвета фона панели вместо одного flat background. Рисование выполняется через UI Toolkit
    /// Painter2D: без пользовательского шейдера и без дополнительных текстур.
    /// </summary>
    [UxmlElement]
    public partial class UiGradientElement : VisualElement
    {
        [UxmlAttribute]
        public Color TopColor
        {
            get => topColor;
            set
            {
                // Alpha is always overwritten to 1, so a translucent value from UXML or code is
                // drawn fully opaque.
                topColor = MakeOpaque(value);
                MarkDirtyRepaint();
            }
        }

        [UxmlAttribute]
        public Color BottomColor
        {
            get => bottomColor;
            set
            {
                bottomColor = MakeOpaque(value);
                MarkDirtyRepaint();
            }
        }

        Color topColor = new(0.0936f, 0.1376f, 0.21f, 1f);
        Color bottomColor = new(0.0252f, 0.0387f, 0.065f, 1f);

        public UiGradientElement()
        {
            // Ignore lets pointer events reach the elements under the gradient instead of stopping
            // at it.
            pickingMode = PickingMode.Ignore;
            generateVisualContent += DrawGradient;
        }

        void DrawGradient(MeshGenerationContext context)
        {
            float width = contentRect.width;
            float height = contentRect.height;
            // A side under one pixel draws nothing, for example before the first layout pass while
            // the size is still zero.
            if (width < 1f || height < 1f)
            {
                return;
            }

            Painter2D painter = context.painter2D;
            // The gradient runs from y = 0 to y = height in local space, where y grows downward,
            // and Clamp holds the end colors beyond those points.
            painter.fillGradient = FillGradient.MakeLinearGradient(
                topColor,
                bottomColor,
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

        static Color MakeOpaque(Color color)
        {
            color.a = 1f;
            return color;
        }
    }
}
