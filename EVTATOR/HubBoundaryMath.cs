using Unity.Mathematics;

namespace EVTATOR
{
    /// <summary>
    /// Чистая математика мягкого возврата в эллиптическую границу hub; не зависит от MonoBehaviour.
    /// </summary>
    public static class HubBoundaryMath
    {
        /// <summary>
        /// Плавно подкручивает компоненту скорости, направленную наружу, только внутри внешней полосы эллипса, затем добавляет нарастающий тяговый возврат к центру.
        /// </summary>
        public static float2 ApplyEllipseReturn(
            float2 position,
            float2 velocity,
            float2 radii,
            float returnBandStart,
            float returnAcceleration,
            float outwardDamping,
            float deltaTime)
        {
            // Absolute radii with a 0.01 floor avoid division by zero and sign flips.
            var safeRadii = math.max(math.abs(radii), new float2(0.01f));
            // Normalized elliptical distance: 1 on the ellipse, e.g. (6,0) with radii (12,4) gives
            // 0.5.
            var boundaryDistance = math.length(position / safeRadii);
            // Capped below 1 so the band width in the next division is never zero.
            var bandStart = math.clamp(returnBandStart, 0f, 0.999f);
            if (boundaryDistance <= bandStart)
                return velocity;

            // Ramps 0 to 1 across the band, e.g. start 0.8 and distance 0.9 gives 0.5; beyond the
            // ellipse it stays 1.
            var blend = math.saturate((boundaryDistance - bandStart) / (1f - bandStart));
            // Direction is radial from the origin, not the ellipse normal; at the origin it is
            // zero and nothing changes.
            var outward = math.normalizesafe(position, float2.zero);
            var outwardSpeed = math.max(0f, math.dot(velocity, outward));
            // Only outward speed is removed, at most all of it per step; inward motion is
            // untouched.
            velocity -= outward * outwardSpeed * math.saturate(math.max(0f, outwardDamping) * blend * math.max(0f, deltaTime));
            velocity -= outward * math.max(0f, returnAcceleration) * blend * math.max(0f, deltaTime);
            return velocity;
        }
    }
}
