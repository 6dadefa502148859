/*
 * Screen-space helpers for edge markers: deciding whether a point is off screen, clamping a
 * direction from the camera centre onto a safe rectangle, checking distance to a base's danger
 * range, and detecting a drop in health.
 */
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Pure edge-marker geometry and event classification, independent of ECS and UI.
    /// </summary>
    public static class EdgeMarkerMath
    {
        /// <summary>
        /// A point behind the camera (z ≤ 0) counts as off screen even when its x and y fall inside
        /// the rect.
        /// </summary>
        public static bool IsOffscreen(Vector3 screenPoint, Rect cameraRect) =>
            screenPoint.z <= 0f ||
            screenPoint.x < cameraRect.xMin || screenPoint.x > cameraRect.xMax ||
            screenPoint.y < cameraRect.yMin || screenPoint.y > cameraRect.yMax;

        public static Vector2 PlaceOnEdge(Vector3 screenPoint, Rect cameraRect, Rect safeRect)
        {
            var center = cameraRect.center;
            var direction = new Vector2(screenPoint.x - center.x, screenPoint.y - center.y);
            // The direction is flipped for points behind the camera, whose projected x and y come
            // out mirrored.
            if (screenPoint.z <= 0f)
                direction = -direction;
            if (direction.sqrMagnitude < 0.0001f)
                direction = Vector2.up;

            // Each ratio is how far along the direction the ray from the centre reaches a safe
            // edge; the smaller one wins. Example: centre x 500, direction x 1000, safe xMax 968
            // gives 0.468, so the marker lands at x 968.
            var toRight = direction.x > 0f ? (safeRect.xMax - center.x) / direction.x : direction.x < 0f ? (safeRect.xMin - center.x) / direction.x : float.PositiveInfinity;
            var toTopOrBottom = direction.y > 0f ? (safeRect.yMax - center.y) / direction.y : direction.y < 0f ? (safeRect.yMin - center.y) / direction.y : float.PositiveInfinity;
            var scale = Mathf.Max(0f, Mathf.Min(toRight, toTopOrBottom));
            return new Vector2(
                Mathf.Clamp(center.x + direction.x * scale, safeRect.xMin, safeRect.xMax),
                Mathf.Clamp(center.y + direction.y * scale, safeRect.yMin, safeRect.yMax));
        }

        /// <summary>
        /// Squared distances are compared; a negative lead counts as zero, and a radius of zero or
        /// less is never danger.
        /// </summary>
        public static bool IsNearDanger(Vector2 shipPosition, Vector2 basePosition, float defenseRadius, float leadDistance) =>
            defenseRadius > 0f && (shipPosition - basePosition).sqrMagnitude <= (defenseRadius + Mathf.Max(0f, leadDistance)) * (defenseRadius + Mathf.Max(0f, leadDistance));

        /// <summary>
        /// A NaN previous value means there is no baseline yet; the 0.0001 margin ignores tiny
        /// float drift.
        /// </summary>
        public static bool TookDamage(float previousHealth, float currentHealth) =>
            !float.IsNaN(previousHealth) && currentHealth < previousHealth - 0.0001f;
    }
}
