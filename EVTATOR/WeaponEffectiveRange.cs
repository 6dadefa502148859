/*
 * Derives a weapon's effective range from its components and turns it into AI acquisition,
 * retention and firing radii. TryResolve prefers projectile speed times lifetime, falls back to
 * the laser's maximum range, and reports whether a positive range was found. The radius methods
 * take that flag and range together with the targeting config. Negative inputs are clamped to zero
 * throughout. When a range exists, a zero static radius in the config means the effective range is
 * used uncapped.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace EVTATOR
{
    public static class WeaponEffectiveRange
    {
        public static float CalculateKineticRange(float launchSpeed, float lifetime)
        {
            // For example, speed 40 and lifetime 2.5 give 100.
            return math.max(0f, launchSpeed) * math.max(0f, lifetime);
        }

        public static float CalculateLaserRange(float maximumRange)
        {
            return math.max(0f, maximumRange);
        }

        public static float CalculateRetentionRange(float effectiveRange, float retentionRangeMultiplier)
        {
            // A multiplier below 1 is raised to 1, so retention never falls short of the effective
            // range.
            return math.max(0f, effectiveRange) * math.max(1f, retentionRangeMultiplier);
        }

        public static bool TryResolve(
            Entity weapon,
            ComponentLookup<ProjectileLaunchSpeed> launchSpeeds,
            ComponentLookup<ProjectileLifetimeConfig> projectileLifetimes,
            ComponentLookup<ContinuousLaserConfig> laserConfigs,
            out float effectiveRange)
        {
            // Both kinetic components are required; a weapon with only one of them goes on to the
            // laser check. A kinetic weapon whose range works out to zero returns false without
            // consulting the laser config.
            if (launchSpeeds.TryGetComponent(weapon, out var launchSpeed) &&
                projectileLifetimes.TryGetComponent(weapon, out var lifetime))
            {
                effectiveRange = CalculateKineticRange(launchSpeed.Value, lifetime.Seconds);
                return effectiveRange > 0f;
            }

            if (laserConfigs.TryGetComponent(weapon, out var laser))
            {
                effectiveRange = CalculateLaserRange(laser.MaximumRange);
                return effectiveRange > 0f;
            }

            effectiveRange = 0f;
            return false;
        }

        public static float ResolveAcquisitionRadius(
            in AiTargetingConfig config,
            bool hasEffectiveRange,
            float effectiveRange)
        {
            var staticRadius = math.max(0f, config.AcquisitionRadius);
            if (!hasEffectiveRange)
            {
                return staticRadius;
            }

            // The config radius acts as a cap. An effective range of 120 with a static radius of
            // 80 gives 80, and a static radius of 0 gives 120.
            return staticRadius > 0f
                ? math.min(math.max(0f, effectiveRange), staticRadius)
                : math.max(0f, effectiveRange);
        }

        public static float ResolveRetentionRadius(
            in AiTargetingConfig config,
            bool hasEffectiveRange,
            float effectiveRange)
        {
            if (hasEffectiveRange)
            {
                var dynamicRadius = CalculateRetentionRange(effectiveRange, config.RetentionRangeMultiplier);
                var staticRadius = math.max(0f, config.RetentionRadius);
                // For example, an effective range of 100 with multiplier 1.5 gives 150. A static
                // radius of 120 then caps it at 120.
                return staticRadius > 0f ? math.min(dynamicRadius, staticRadius) : dynamicRadius;
            }

            return math.max(0f, config.RetentionRadius);
        }

        public static float ResolveFiringRadius(
            in AiTargetingConfig config,
            bool hasEffectiveRange,
            float effectiveRange)
        {
            // With a range, the firing radius matches the acquisition radius. Without one, it
            // falls back to the retention radius when the acquisition radius is zero.
            if (hasEffectiveRange)
            {
                var acquisitionRadius = math.max(0f, config.AcquisitionRadius);
                return acquisitionRadius > 0f
                    ? math.min(math.max(0f, effectiveRange), acquisitionRadius)
                    : math.max(0f, effectiveRange);
            }

            var staticRadius = math.max(0f, config.AcquisitionRadius);
            return staticRadius > 0f ? staticRadius : math.max(0f, config.RetentionRadius);
        }
    }
}
