/*
 * Draws four L-shaped corner brackets around a target point, using LineRenderers that are children
 * of one root object. The constructor builds the renderers once. Update moves the root to the
 * center and rebuilds the geometry from a camera-derived line width, so the marker keeps a roughly
 * steady screen size but never shrinks inside the collision radius. Dispose destroys the root
 * together with its children.
 */
using Unity.Collections;
using UnityEngine;
using UnityEngine.Rendering;

namespace EVTATOR
{
    public sealed class MissileTargetMarkerView
    {
        private static readonly Color MarkerColor = new Color(0.13f, 0.39f, 1f, 0.95f);

        private readonly GameObject root;
        private readonly LineRenderer[] corners = new LineRenderer[4];

        public MissileTargetMarkerView(Transform parent, Material material, string name = "Missile Target")
        {
            root = new GameObject(name);
            root.transform.SetParent(parent, false);
            ClientSceneFlowController.AttachArenaVisual(root);

            for (int i = 0; i < corners.Length; i++)
            {
                LineRenderer corner = new GameObject("Corner").AddComponent<LineRenderer>();
                corner.transform.SetParent(root.transform, false);
                corner.sharedMaterial = material;
                // Local-space points move with the root, so Update only has to reposition the root
                // when the center moves.
                corner.useWorldSpace = false;
                corner.positionCount = 3;
                corner.alignment = LineAlignment.TransformZ;
                corner.numCornerVertices = 2;
                corner.sortingOrder = 100;
                corner.startColor = MarkerColor;
                corner.endColor = MarkerColor;
                corners[i] = corner;
            }
        }

        public void Update(Vector3 center, float collisionRadius, Camera camera)
        {
            root.transform.SetPositionAndRotation(center, Quaternion.identity);
            float screenLineWidth = WorldSpaceLineWidth.FromCamera(camera, 1f, center.z);
            // With collisionRadius 1 and screenLineWidth 0.02, halfSize = max(1.25, 0.48) = 1.25,
            // arm = min(0.475, 0.32) = 0.32 and lineWidth = max(0.025, 0.06) = 0.06.
            float halfSize = Mathf.Max(collisionRadius + 0.25f, screenLineWidth * 24f);
            float arm = Mathf.Min(halfSize * 0.38f, screenLineWidth * 16f);
            float lineWidth = Mathf.Max(0.025f, screenLineWidth * 3f);

            for (int i = 0; i < corners.Length; i++)
            {
                // The two low bits of i choose the quadrant: 0 gives (-,-), 1 gives (+,-), 2 gives
                // (-,+) and 3 gives (+,+).
                float sx = (i & 1) == 0 ? -1f : 1f;
                float sy = (i & 2) == 0 ? -1f : 1f;
                LineRenderer corner = corners[i];
                corner.widthMultiplier = lineWidth;
                // The three points run from the horizontal edge to the corner and on to the
                // vertical edge, tracing an L of length arm in the local XY plane.
                corner.SetPosition(0, new Vector3(sx * (halfSize - arm), sy * halfSize, 0f));
                corner.SetPosition(1, new Vector3(sx * halfSize, sy * halfSize, 0f));
                corner.SetPosition(2, new Vector3(sx * halfSize, sy * (halfSize - arm), 0f));
            }
        }

        public void Dispose()
        {
            if (root != null)
            {
                Object.Destroy(root);
            }
        }
    }
}
