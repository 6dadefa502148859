/*
 * Pure easing and direction helpers for warp visuals, with every progress input clamped to 0..1
 * before use.
 */
using UnityEngine;

namespace EVTATOR
{
    /// <summary>Pure visual-only math for warp presentation.</summary>
    public static class WarpPresentationMath
    {
        public static Vector2 ResolveDirection(
            Vector2 startPosition, Vector2 endPosition, Vector2 fallback)
        {
            var delta = endPosition - startPosition;
            if (delta.sqrMagnitude > 0.0001f)
                return delta.normalized;
            // The fallback is used only when the endpoints nearly coincide, and up only when the
            // fallback is near zero as well.
            return fallback.sqrMagnitude > 0.0001f
                ? fallback.normalized
                : Vector2.up;
        }

        /// <summary>Arrival decelerates at the destination; departure accelerates into flight.</summary>
        public static float EvaluateTravelProgress(float progress, WarpTravelMode mode)
        {
            var linear = Mathf.Clamp01(progress);
            // Any mode other than Departure gets the ease-out curve; progress 0.5 maps to 0.875
            // for arrival and 0.125 for departure.
            return mode != WarpTravelMode.Departure
                ? 1f - Mathf.Pow(1f - linear, 3f)
                : linear * linear * linear;
        }

        public static float EvaluateAlignmentProgress(float progress)
        {
            var clamped = Mathf.Clamp01(progress);
            // Smoothstep: 0.25 maps to 0.15625, easing the slerp in and out at both ends.
            return clamped * clamped * (3f - 2f * clamped);
        }

        public static Quaternion EvaluateAlignmentRotation(
            Quaternion start, Quaternion target, float progress)
        {
            return Quaternion.Slerp(start, target, EvaluateAlignmentProgress(progress));
        }
    }
}
