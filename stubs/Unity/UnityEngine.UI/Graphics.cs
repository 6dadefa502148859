// Part of the Unity stand-in: uGUI graphics, text and selectables as plain state, without a canvas (see README, stubs/).
using System.Collections.Generic;

namespace UnityEngine.UI
{
    /// <summary>Vertices and triangles a graphic builds in OnPopulateMesh.</summary>
    public class VertexHelper
    {
        private readonly List<UIVertex> vertices = new List<UIVertex>();
        private readonly List<int> indices = new List<int>();

        public int currentVertCount => vertices.Count;

        public void Clear()
        {
            vertices.Clear();
            indices.Clear();
        }

        public void AddVert(UIVertex v) => vertices.Add(v);

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            indices.Add(idx0);
            indices.Add(idx1);
            indices.Add(idx2);
        }

        public void PopulateUIVertex(ref UIVertex vertex, int i) => vertex = vertices[i];
    }

    /// <summary>
    /// A uGUI graphic. Marking its vertices dirty rebuilds its mesh at once through OnPopulateMesh
    /// (stand-in: the result is kept in <see cref="mesh"/>); nothing is drawn.
    /// </summary>
    public abstract class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public virtual bool raycastTarget { get; set; } = true;

        /// <summary>Stand-in: the mesh built by the last rebuild.</summary>
        public VertexHelper mesh { get; } = new VertexHelper();

        public virtual void SetVerticesDirty() => OnPopulateMesh(mesh);

        protected virtual void OnPopulateMesh(VertexHelper vh) => vh.Clear();

        /// <summary>
        /// The graphic's rectangle about its centre: the size its RectTransform's anchors and offsets
        /// give inside its parents, the outermost filling the screen.
        /// </summary>
        public Rect GetPixelAdjustedRect()
        {
            Vector2 size = SizeOf(transform);
            return new Rect(-size.x * 0.5f, -size.y * 0.5f, size.x, size.y);
        }

        private static Vector2 SizeOf(Transform node)
        {
            if (!(node is RectTransform rectTransform))
                return new Vector2(Screen.width, Screen.height);
            Vector2 parent = SizeOf(rectTransform.parent);
            return new Vector2(
                (rectTransform.anchorMax.x - rectTransform.anchorMin.x) * parent.x + rectTransform.offsetMax.x - rectTransform.offsetMin.x,
                (rectTransform.anchorMax.y - rectTransform.anchorMin.y) * parent.y + rectTransform.offsetMax.y - rectTransform.offsetMin.y);
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic { }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = string.Empty;
        public Font font { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;

        public virtual bool IsInteractable() => interactable && isActiveAndEnabled;
    }

    public class Button : Selectable { }

    public class InputField : Selectable { }
}
