/*
 * Draws a world-space nickname label: a coloured face TextMesh over four black copies offset left,
 * right, up and down, plus a LineRenderer accent. SetIdentity sets the text on every copy and
 * applies the colour. UpdateLayout places and sizes the label each time it is called, using a
 * world-units-per-pixel factor. A label marked as local is hidden entirely. Dispose destroys the
 * whole hierarchy.
 */
using Unity.Collections;
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Nickname label for remote ship instances: a readable face drawn over
    /// a black outline made of offset copies of the same text.
    /// </summary>
    public sealed class WorldSpaceShipLabelView
    {
        /// <summary>
        /// Each outline copy is shifted by outlinePixels in one of these four directions, and
        /// together they form the black border.
        /// </summary>
        private static readonly Vector2[] OutlineDirections =
        {
            Vector2.left,
            Vector2.right,
            Vector2.up,
            Vector2.down
        };

        private readonly GameObject root;
        private readonly TextMesh face;
        private readonly TextMesh[] outlines;
        private readonly LineRenderer localAccent;

        public WorldSpaceShipLabelView(Material lineMaterial, int sortingOrder)
        {
            root = new GameObject("Ship Nickname");
            face = CreateText(
                "Face",
                root.transform,
                sortingOrder,
                Color.white);
            // The outlines sort one below the face so the face always draws on top of them.
            outlines = new TextMesh[OutlineDirections.Length];
            for (int index = 0; index < outlines.Length; index++)
            {
                outlines[index] = CreateText(
                    $"Outline {index + 1}",
                    root.transform,
                    sortingOrder - 1,
                    Color.black);
            }

            var accent = new GameObject("Local Accent");
            accent.transform.SetParent(root.transform, false);
            localAccent = accent.AddComponent<LineRenderer>();
            // The accent's points are relative to the root, so they move with the label. It starts
            // disabled.
            localAccent.useWorldSpace = false;
            localAccent.positionCount = 3;
            localAccent.alignment = LineAlignment.TransformZ;
            localAccent.numCornerVertices = 2;
            localAccent.sharedMaterial = lineMaterial;
            localAccent.sortingOrder = sortingOrder;
            localAccent.enabled = false;
        }

        /// <summary>
        /// Only the face and the accent take the player colour. The outline copies keep their black
        /// colour.
        /// </summary>
        public void SetIdentity(FixedString64Bytes playerName, Color color)
        {
            string displayName = playerName.ToString();
            face.text = displayName;
            face.color = color;
            localAccent.startColor = color;
            localAccent.endColor = color;
            for (int index = 0; index < outlines.Length; index++)
            {
                outlines[index].text = displayName;
            }
        }

        public static Vector3 CalculateAnchor(
            Vector3 shipPosition,
            float collisionRadius,
            float paddingWorldUnits)
        {
            // Negative inputs count as 0. For example, a ship at (0,0,0) with radius 1.5 and
            // padding 0.25 gives (0,1.75,0).
            return shipPosition + Vector3.up
                * (Mathf.Max(0f, collisionRadius)
                   + Mathf.Max(0f, paddingWorldUnits));
        }

        public void UpdateLayout(
            Vector3 position,
            float worldUnitsPerPixel,
            float heightPixels,
            float outlinePixels,
            float accentWidthPixels,
            bool isLocal)
        {
            // Deactivating the root hides the face, outlines and accent together. A local label
            // returns before any layout work.
            root.SetActive(!isLocal);
            if (isLocal)
            {
                return;
            }

            root.transform.SetPositionAndRotation(position, Quaternion.identity);
            // For example, 0.01 world units per pixel at 24 pixels gives a character size of 0.24,
            // and a 2-pixel outline gives offsets of 0.02.
            float characterSize = worldUnitsPerPixel * heightPixels;
            face.characterSize = characterSize;
            for (int index = 0; index < outlines.Length; index++)
            {
                outlines[index].characterSize = characterSize;
                Vector2 offset = OutlineDirections[index]
                    * outlinePixels
                    * worldUnitsPerPixel;
                outlines[index].transform.localPosition = new Vector3(
                    offset.x,
                    offset.y,
                    0f);
            }

            // The accent is switched off on every layout pass in this path.
            localAccent.enabled = false;
        }

        public void Dispose()
        {
            if (root != null)
            {
                // Destroying the root also destroys its children (face, outlines and accent) at
                // the end of the frame.
                Object.Destroy(root);
            }
        }

        private static TextMesh CreateText(
            string name,
            Transform parent,
            int sortingOrder,
            Color color)
        {
            var gameObject = new GameObject(name);
            gameObject.transform.SetParent(parent, false);
            var text = gameObject.AddComponent<TextMesh>();
            // The middle-centre anchor centres each text on its own position, so the outline
            // offsets shift evenly around the face.
            text.anchor = TextAnchor.MiddleCenter;
            text.alignment = TextAlignment.Center;
            text.fontSize = 64;
            text.color = color;
            // Adding a TextMesh also adds a MeshRenderer, which is fetched here to set the sorting
            // order.
            gameObject.GetComponent<MeshRenderer>().sortingOrder = sortingOrder;
            return text;
        }
    }
}
