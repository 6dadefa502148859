/*
 * Measures a sprite hierarchy's extent in its root's frame, and projects such bounds into a
 * rotated 2D axis-aligned box. TryCalculate moves the four corners of each child sprite's
 * rectangle, inactive ones included, into a frame that keeps the root's position and rotation but
 * not its scale. It grows one box from those points through EncapsulatePoint and BoundsState.
 * CalculateWorldAabb takes a local box and a rotation and returns the center offset and size of
 * the x/y box that encloses the box once rotated.
 */
using Unity.Mathematics;
using UnityEngine;

namespace EVTATOR
{
    public static class SpriteHierarchyBounds
    {
        public static bool TryCalculate(GameObject root, out Bounds bounds)
        {
            bounds = default;
            if (root == null)
            {
                return false;
            }

            SpriteRenderer[] renderers = root.GetComponentsInChildren<SpriteRenderer>(true);
            var state = new BoundsState();
            // The root's scale is replaced by one before inverting, so the result keeps the root's
            // own scale along with child scales, in world units around the root's pivot.
            Matrix4x4 rootToLocalWorld = Matrix4x4.TRS(
                root.transform.position,
                root.transform.rotation,
                Vector3.one).inverse;

            // Renderers without a sprite are skipped. If none remain, the method returns false
            // with default bounds.
            foreach (SpriteRenderer renderer in renderers)
            {
                if (renderer.sprite == null)
                {
                    continue;
                }

                // Corners use z = 0, so only the sprite's flat rectangle counts toward the box.
                Bounds spriteBounds = renderer.sprite.bounds;
                Matrix4x4 spriteToRoot =
                    rootToLocalWorld * renderer.transform.localToWorldMatrix;
                EncapsulatePoint(
                    spriteToRoot.MultiplyPoint3x4(new Vector3(
                        spriteBounds.min.x,
                        spriteBounds.min.y,
                        0f)),
                    ref state);
                EncapsulatePoint(
                    spriteToRoot.MultiplyPoint3x4(new Vector3(
                        spriteBounds.min.x,
                        spriteBounds.max.y,
                        0f)),
                    ref state);
                EncapsulatePoint(
                    spriteToRoot.MultiplyPoint3x4(new Vector3(
                        spriteBounds.max.x,
                        spriteBounds.min.y,
                        0f)),
                    ref state);
                EncapsulatePoint(
                    spriteToRoot.MultiplyPoint3x4(new Vector3(
                        spriteBounds.max.x,
                        spriteBounds.max.y,
                        0f)),
                    ref state);
            }

            bounds = state.calculatedBounds;
            return state.hasBounds;
        }

        public static void CalculateWorldAabb(
            Bounds localBounds,
            quaternion rotation,
            out float2 centerOffset,
            out float2 size)
        {
            // Each half-size axis adds the absolute x or y parts of the rotated unit axes,
            // weighted by the extents; z extents are ignored. For example, extents (2,1) rotated
            // 90° about z give a half-size of (1,2) and a size of (2,4).
            float3 rotatedCenter = math.mul(rotation, localBounds.center);
            float3 rotatedX = math.mul(rotation, new float3(1f, 0f, 0f));
            float3 rotatedY = math.mul(rotation, new float3(0f, 1f, 0f));
            Vector3 extents = localBounds.extents;
            var halfSize = new float2(
                math.abs(rotatedX.x) * extents.x + math.abs(rotatedY.x) * extents.y,
                math.abs(rotatedX.y) * extents.x + math.abs(rotatedY.y) * extents.y);
            centerOffset = rotatedCenter.xy;
            size = halfSize * 2f;
        }

        private static void EncapsulatePoint(Vector3 point, ref BoundsState state)
        {
            // The first point starts a zero-size box at that point; starting from default Bounds
            // would wrongly pull in the origin.
            if (!state.hasBounds)
            {
                state.calculatedBounds = new Bounds(point, Vector3.zero);
                state.hasBounds = true;
                return;
            }

            state.calculatedBounds.Encapsulate(point);
        }

        private struct BoundsState
        {
            public bool hasBounds;
            public Bounds calculatedBounds;
        }
    }
}
