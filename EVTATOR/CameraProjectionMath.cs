using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Side-effect-free geometry used to relate a perspective camera, the canonical gameplay plane
    /// and mouse coordinates.
    /// </summary>
    public static class CameraProjectionMath
    {
        /// <summary>
        /// Current gameplay plane stored as the Z component of Transform.position.
        /// </summary>
        public const float GameplayPlaneZ = 0f;

        /// <summary>
        /// Floors that keep the tangent and division finite: a 0 or 180 degree angle would give a
        /// zero or unbounded tangent.
        /// </summary>
        private const float MinimumViewHalfHeight = 0.01f;
        private const float MinimumFieldOfView = 1f;
        private const float MaximumFieldOfView = 179f;
        private const float ParallelRayEpsilon = 0.000001f;

        /// <summary>
        /// Computes the distance from the camera to its target plane for a given half-height.
        /// </summary>
        /// <param name="viewHalfHeight">Distance from the vertical viewport center to its top edge.</param>
        /// <param name="verticalFieldOfView">Perspective vertical angle of view in degrees.</param>
        /// <returns>Positive camera-to-plane distance.</returns>
        public static float CalculateCameraDistance(float viewHalfHeight, float verticalFieldOfView)
        {
            // A zero half-height would place the camera on the plane, so it is floored at 0.01.
            float height = Mathf.Max(MinimumViewHalfHeight, viewHalfHeight);
            float fieldOfView = Mathf.Clamp(verticalFieldOfView, MinimumFieldOfView, MaximumFieldOfView);

            // Inverse of CalculateViewHalfHeight; with a half-height of 10 and 40 degrees,
            // tan(20°) ≈ 0.364 gives a distance of about 27.5.
            return height / Mathf.Tan(0.5f * fieldOfView * Mathf.Deg2Rad);
        }

        /// <summary>
        /// Computes the viewport half-height from a plane distance and perspective field of view.
        /// </summary>
        /// <param name="distance">Distance from the camera to a plane in front of it; negative values count as zero.</param>
        /// <param name="verticalFieldOfView">Perspective vertical angle of view in degrees.</param>
        /// <returns>Distance from the visible vertical center to its top edge.</returns>
        public static float CalculateViewHalfHeight(float distance, float verticalFieldOfView)
        {
            // A plane behind the camera counts as distance zero, so the result is never negative.
            float signedDistance = Mathf.Max(0f, distance);
            float fieldOfView = Mathf.Clamp(verticalFieldOfView, MinimumFieldOfView, MaximumFieldOfView);

            return signedDistance * Mathf.Tan(0.5f * fieldOfView * Mathf.Deg2Rad);
        }

        /// <summary>
        /// Computes the full visible size on a plane; a non-positive aspect yields zero width.
        /// </summary>
        /// <param name="distance">Distance from the camera to a plane in front of it.</param>
        /// <param name="verticalFieldOfView">Perspective vertical angle of view in degrees.</param>
        /// <param name="aspect">Horizontal width divided by vertical height of the viewport.</param>
        /// <returns>Full visible dimensions in scene world units, clamped to non-negative values.</returns>
        public static Vector2 CalculateViewportSize(float distance, float verticalFieldOfView, float aspect)
        {
            float halfHeight = CalculateViewHalfHeight(distance, verticalFieldOfView);

            float height = halfHeight * 2f;
            // Width follows from height times aspect; with height 20 and aspect 16/9 the width is
            // about 35.6.
            return new Vector2(height * Mathf.Max(0f, aspect), height);
        }

        /// <summary>
        /// Projects a screen point through Unity's camera ray onto a plane of constant Z.
        /// </summary>
        /// <param name="camera">Camera supplying the screen ray; null returns false.</param>
        /// <param name="screenPosition">Screen position in Unity pixel coordinates.</param>
        /// <param name="planeZ">Target plane Z, normally GameplayPlaneZ.</param>
        /// <param name="worldPosition">Projected XY position when the intersection is in front.</param>
        /// <returns>True when the ray is not parallel to the plane and the intersection is forward.</returns>
        public static bool TryScreenPointToPlane(Camera camera, Vector2 screenPosition, float planeZ, out Vector2 worldPosition)
        {
            // Assigned first because the out parameter must be set even when the camera is null
            // and the call is skipped.
            worldPosition = default;
            return camera != null && TryProjectRayToPlane(camera.ScreenPointToRay(screenPosition), planeZ, out worldPosition);
        }

        /// <summary>
        /// Projects a Unity ray to a plane and accepts only intersections located in front of its origin.
        /// </summary>
        /// <param name="ray">Ray to intersect with the plane.</param>
        /// <param name="planeZ">Target plane Z, normally GameplayPlaneZ.</param>
        /// <param name="worldPosition">XY coordinate of the forward intersection.</param>
        /// <returns>True only when |ray.direction.z| exceeds the parallel epsilon and t is non-negative.</returns>
        public static bool TryProjectRayToPlane(Ray ray, float planeZ, out Vector2 worldPosition)
        {
            worldPosition = default;

            // |direction.z| is the cosine of the angle between the ray and the plane normal. Smaller absolute
            // values require an unbounded multiplier, so rays in the plane cannot produce one reliable point.
            if (Mathf.Abs(ray.direction.z) <= ParallelRayEpsilon)
            {
                return false;
            }

            // Ray parameter t at which origin.z + t * direction.z reaches planeZ; a negative t
            // means the plane lies behind the origin.
            float distance = (planeZ - ray.origin.z) / ray.direction.z;
            if (distance < 0f)
            {
                return false;
            }

            Vector3 point = ray.GetPoint(distance);
            worldPosition = new Vector2(point.x, point.y);
            return true;
        }
    }
}
