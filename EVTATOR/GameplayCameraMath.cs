/*
 * Stateless camera helpers. They map zoom to a viewport half-height, turn the pointer into
 * dead-zoned input in −1..1, and turn that input into a pan offset that keeps the ship inside a
 * screen margin. Further helpers normalize distance, radius and impact into bounded factors. Every
 * input is clamped to a safe range first, so zero or negative settings give finite results instead
 * of dividing by zero.
 */
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Camera calculations kept outside of MonoBehaviour frame scheduling.
    /// </summary>
    public static class GameplayCameraMath
    {
        /// <summary>
        /// A small floor shared for sizes. It is also the minimum gap between dead zone and
        /// full-response distance, and the minimum response exponent.
        /// </summary>
        private const float MinimumHalfHeight = 0.01f;

        public static float ResolveViewportHalfHeight(
            float legacyHalfHeight,
            float normalizedZoom,
            float minimumViewportFactor,
            float maximumViewportFactor)
        {
            float legacy = Mathf.Max(MinimumHalfHeight, legacyHalfHeight);
            float minimum = Mathf.Max(MinimumHalfHeight, minimumViewportFactor);
            // Raising maximum to at least minimum keeps a swapped pair from reversing the zoom
            // direction.
            float maximum = Mathf.Max(minimum, maximumViewportFactor);
            // Zoom 0 uses the maximum factor and zoom 1 the minimum, so higher zoom shows less.
            // For example, legacy 10, factors 0.6..1.2 and zoom 0.5 give 10 × 0.9 = 9.
            return legacy * Mathf.Lerp(maximum, minimum, Mathf.Clamp01(normalizedZoom));
        }

        /// <summary>
        /// Converts the logical cursor into -1..1 screen coordinates and applies a circular dead zone.
        /// </summary>
        public static Vector2 ResolveCursorInput(
            Vector2 pointerPosition,
            Vector2 viewportSize,
            float deadZone,
            float responseExponent,
            float fullResponseDistance)
        {
            if (viewportSize.x <= 0f || viewportSize.y <= 0f)
            {
                return Vector2.zero;
            }

            Vector2 viewportCenter = viewportSize * 0.5f;
            // Each axis is divided by its own half-extent, so viewport corners map to (±1, ±1)
            // with a length of √2 before the clamp below.
            Vector2 normalizedPointer = new(
                (pointerPosition.x - viewportCenter.x) / viewportCenter.x,
                (pointerPosition.y - viewportCenter.y) / viewportCenter.y);
            float distance = Mathf.Clamp01(normalizedPointer.magnitude);
            float safeDeadZone = Mathf.Clamp(deadZone, 0f, 0.999f);

            if (distance <= safeDeadZone)
            {
                return Vector2.zero;
            }

            // Full response stays at least 0.01 past the dead zone, which keeps the divisor below
            // positive.
            float safeFullResponseDistance = Mathf.Clamp(fullResponseDistance, safeDeadZone + MinimumHalfHeight, 1f);
            float responseDistance = Mathf.Pow(
                Mathf.Clamp01((distance - safeDeadZone) / (safeFullResponseDistance - safeDeadZone)),
                Mathf.Max(MinimumHalfHeight, responseExponent));
            // Direction comes from the pointer and magnitude from the curve. For example, dead
            // zone 0.1, full distance 0.6, exponent 2 and distance 0.35 give ((0.35 − 0.1) / 0.5)²
            // = 0.25.
            return normalizedPointer.normalized * responseDistance;
        }

        public static Vector2 ResolvePanOffset(
            Vector2 cursorInput,
            float legacyHalfHeight,
            float viewportHalfHeight,
            float aspect,
            float shipScreenEdgeMargin,
            float edgeSoftness)
        {
            float legacyVertical = Mathf.Max(MinimumHalfHeight, legacyHalfHeight);
            float safeAspect = Mathf.Max(MinimumHalfHeight, aspect);
            float safeViewportHalfHeight = Mathf.Max(MinimumHalfHeight, viewportHalfHeight);
            // Zero when the zoomed viewport is as tall as the legacy one or taller, and positive
            // when zoomed in.
            float legacyHorizontal = Mathf.Max(0f, legacyVertical - safeViewportHalfHeight);
            float unlockedHorizontal = legacyHorizontal / safeAspect;
            float viewportHalfWidth = safeViewportHalfHeight * safeAspect;
            // Both axes share one maximum displacement, so the shorter axis gets more travel. For
            // example, legacy 10, viewport 8 and aspect 2 give L = 2 and width 16, so max(16 + 1,
            // 8 + 2) = 17, leaving travel 1 horizontally and 9 vertically.
            float maximumCameraDisplacement = Mathf.Max(
                viewportHalfWidth + unlockedHorizontal,
                safeViewportHalfHeight + legacyHorizontal);
            float horizontalCameraTravel = Mathf.Max(0f, maximumCameraDisplacement - viewportHalfWidth);
            float verticalCameraTravel = Mathf.Max(0f, maximumCameraDisplacement - safeViewportHalfHeight);
            return new Vector2(
                ResolveSafeAxisOffset(
                    cursorInput.x,
                    horizontalCameraTravel,
                    viewportHalfWidth,
                    shipScreenEdgeMargin,
                    edgeSoftness),
                ResolveSafeAxisOffset(
                    cursorInput.y,
                    verticalCameraTravel,
                    safeViewportHalfHeight,
                    shipScreenEdgeMargin,
                    edgeSoftness));
        }

        private static float ResolveSafeAxisOffset(
            float input,
            float requestedTravel,
            float viewportHalfExtent,
            float shipScreenEdgeMargin,
            float edgeSoftness)
        {
            float clampedInput = Mathf.Clamp(input, -1f, 1f);
            float inputMagnitude = Mathf.Abs(clampedInput);
            float safeMargin = Mathf.Clamp(shipScreenEdgeMargin, 0f, 0.95f);
            // The safe band; for example, half extent 8 with margin 0.25 gives 6.
            float maximumSafeOffset = Mathf.Max(0f, viewportHalfExtent * (1f - safeMargin));
            // When full travel already fits inside the safe band, input maps linearly with no
            // cushioning.
            if (requestedTravel <= maximumSafeOffset)
            {
                return clampedInput * requestedTravel;
            }

            float normalizedSoftness = Mathf.Clamp01(edgeSoftness);
            if (normalizedSoftness <= 0f)
            {
                // With zero softness the offset is linear up to the safe limit and then stops
                // hard.
                return Mathf.Sign(clampedInput) * Mathf.Min(inputMagnitude * requestedTravel, maximumSafeOffset);
            }

            // Softness ends the linear part early. With safe offset 6, travel 9 and softness 0.5,
            // the limit is 6/9 × 0.5 ≈ 0.333, which is an offset of 3.
            float linearLimit = (maximumSafeOffset / requestedTravel) * (1f - normalizedSoftness);
            if (inputMagnitude <= linearLimit)
            {
                return clampedInput * requestedTravel;
            }

            float easedT = Mathf.InverseLerp(linearLimit, 1f, inputMagnitude);
            // Quadratic ease-out. It starts at the linear part's end value and reaches exactly
            // maximumSafeOffset at input 1, so the offset never leaves the safe band.
            float cushionedT = 1f - ((1f - easedT) * (1f - easedT));
            float softenedOffset = Mathf.Lerp(
                linearLimit * requestedTravel,
                maximumSafeOffset,
                cushionedT);
            return Mathf.Sign(clampedInput) * softenedOffset;
        }

        /// <summary>
        /// Distance-only attenuation; deliberately excludes gameplay line-of-sight and LoS occlusion state.
        /// </summary>
        public static float ResolveDistanceAttenuation(float distance, float maximumDistance)
        {
            if (maximumDistance <= 0f)
            {
                return 0f;
            }

            // Linear falloff: 1 at distance 0 and 0 at or beyond maximumDistance. For example, 3
            // of 12 gives 0.75.
            return 1f - Mathf.Clamp01(Mathf.Max(0f, distance) / maximumDistance);
        }

        public static float ResolveRadiusScale(float radius, float referenceRadius, float minimumScale, float maximumScale)
        {
            float safeReference = Mathf.Max(MinimumHalfHeight, referenceRadius);
            float safeMinimumScale = Mathf.Max(0f, minimumScale);
            float safeMaximumScale = Mathf.Max(safeMinimumScale, maximumScale);
            // For example, radius 3, reference 2 and a scale range of 0.5..1.2 give 1.5, which is
            // clamped to 1.2.
            return Mathf.Clamp(Mathf.Max(0f, radius) / safeReference, safeMinimumScale, safeMaximumScale);
        }

        /// <summary>
        /// Normalization of simulation impulse magnitude into a 0..1 strength.
        /// </summary>
        public static float ResolveCollisionImpulseStrength(float impact, float minimumImpact, float fullImpact, float exponent)
        {
            float safeMinimum = Mathf.Max(0f, minimumImpact);
            // Full impact stays 0.001 above minimum so the divisor is positive. Flooring the
            // exponent at 1 keeps weak hits at or below the linear strength.
            float safeFull = Mathf.Max(safeMinimum + 0.001f, fullImpact);
            return Mathf.Pow(
                Mathf.Clamp01((Mathf.Max(0f, impact) - safeMinimum) / (safeFull - safeMinimum)),
                Mathf.Max(1f, exponent));
        }
    }
}
