/*
 * uGUI graphic that builds one quad over its pixel-adjusted rectangle, with the top color on its
 * upper vertices and the bottom color on its lower ones, so the canvas interpolates a vertical
 * gradient. SetColors changes both colors and marks the vertices dirty, which makes the canvas
 * call OnPopulateMesh again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EVTATOR.UI
{
    /// <summary>
    /// Процедурный градиент для общего Canvas.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class UiGradientGraphic : MaskableGraphic
    {
        [SerializeField, Tooltip("Цвет верхнего края градиента.")]
        Color topColor = Color.black;
        [SerializeField, Tooltip("Цвет нижнего края градиента.")]
        Color bottomColor = Color.black;

        public Color TopColor => topColor;
        public Color BottomColor => bottomColor;

        /// <summary>
        /// Обновляет оба цвета и пересобирает mesh.
        /// </summary>
        public void SetColors(Color top, Color bottom)
        {
            topColor = top;
            bottomColor = bottom;
            SetVerticesDirty();
        }

        protected override void OnPopulateMesh(VertexHelper vertexHelper)
        {
            vertexHelper.Clear();

            Rect rect = GetPixelAdjustedRect();
            UIVertex vertex = UIVertex.simpleVert;

            // In canvas space y grows upward, so yMin is the bottom edge; the vertices go
            // bottom-left, top-left, top-right, bottom-right as indices 0 to 3.
            vertex.position = new Vector2(rect.xMin, rect.yMin);
            // Vertex colors come straight from the fields, so the Graphic's own color property
            // does not tint this mesh.
            vertex.color = bottomColor;
            vertexHelper.AddVert(vertex);

            vertex.position = new Vector2(rect.xMin, rect.yMax);
            vertex.color = topColor;
            vertexHelper.AddVert(vertex);

            vertex.position = new Vector2(rect.xMax, rect.yMax);
            vertex.color = topColor;
            vertexHelper.AddVert(vertex);

            vertex.position = new Vector2(rect.xMax, rect.yMin);
            vertex.color = bottomColor;
            vertexHelper.AddVert(vertex);

            // Triangles 0-1-2 and 2-3-0 split the quad along its bottom-left to top-right
            // diagonal.
            vertexHelper.AddTriangle(0, 1, 2);
            vertexHelper.AddTriangle(2, 3, 0);
        }
    }
}
