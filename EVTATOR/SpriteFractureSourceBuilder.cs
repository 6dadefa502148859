using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Builds the fracture source of a prefab from the sprite drawn by its gameplay hull.
    /// </summary>
    public static class SpriteFractureSourceBuilder
    {
        /// <summary>
        /// Finds the GameplayHullAuthoring under the root (inactive children included) and the sprite
        /// of the SpriteRenderer on the same object. The sprite's local bounds are moved into the
        /// root's space: Center is their centre, and AxisX and AxisY are their full width and height,
        /// so the fracture square from -0.5 to 0.5 covers the sprite. Fragment counts are clamped to
        /// 0..255. Returns false when the hull, its SpriteRenderer or the sprite is missing.
        /// </summary>
        public static bool TryBuild(
            GameObject root,
            string definitionId,
            int minimumFragmentCount,
            int maximumFragmentCount,
            out SpriteFractureSource source,
            out GameplayHullAuthoring hull,
            out Sprite sprite)
        {
            source = default;
            sprite = null;
            hull = root != null ? root.GetComponentInChildren<GameplayHullAuthoring>(true) : null;
            SpriteRenderer renderer = hull != null ? hull.GetComponent<SpriteRenderer>() : null;
            if (renderer == null || renderer.sprite == null)
            {
                return false;
            }

            sprite = renderer.sprite;
            Bounds bounds = ShipSpriteGeometry.ResolveLocalBounds(sprite);
            Transform body = root.transform;
            Transform spriteTransform = renderer.transform;
            Vector3 center = body.InverseTransformPoint(spriteTransform.TransformPoint(bounds.center));
            Vector3 right = body.InverseTransformPoint(
                spriteTransform.TransformPoint(bounds.center + new Vector3(bounds.size.x, 0f, 0f)));
            Vector3 up = body.InverseTransformPoint(
                spriteTransform.TransformPoint(bounds.center + new Vector3(0f, bounds.size.y, 0f)));

            source = new SpriteFractureSource
            {
                DefinitionId = (FixedString64Bytes)definitionId,
                Center = new float2(center.x, center.y),
                AxisX = new float2(right.x - center.x, right.y - center.y),
                AxisY = new float2(up.x - center.x, up.y - center.y),
                MinimumFragmentCount = (byte)math.clamp(minimumFragmentCount, 0, 255),
                MaximumFragmentCount = (byte)math.clamp(maximumFragmentCount, 0, 255)
            };
            return true;
        }
    }
}
