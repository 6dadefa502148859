/*
 * Computes a sprite's local 2D bounding box from its mesh vertices. A null sprite gives a default
 * Bounds.
 */
using UnityEngine;

namespace EVTATOR
{
    public static class ShipSpriteGeometry
    {
        public static Bounds ResolveLocalBounds(Sprite sprite)
        {
            return sprite == null ? default : CalculateLocalBounds(sprite.vertices, sprite.bounds);
        }

        public static Bounds CalculateLocalBounds(Vector2[] vertices, Bounds fallback)
        {
            // Missing vertices fall back to the sprite's own bounds.
            if (vertices == null || vertices.Length == 0)
            {
                return fallback;
            }

            var min = vertices[0];
            var max = vertices[0];
            for (var index = 1; index < vertices.Length; ++index)
            {
                min = Vector2.Min(min, vertices[index]);
                max = Vector2.Max(max, vertices[index]);
            }

            var size = max - min;
            // A box with zero width or zero height, such as vertices that all lie on one line,
            // also falls back. Otherwise the box is centred between min and max and has zero
            // depth.
            return size.x <= Mathf.Epsilon || size.y <= Mathf.Epsilon
                ? fallback
                : new Bounds((min + max) * 0.5f, new Vector3(size.x, size.y, 0f));
        }
    }
}
