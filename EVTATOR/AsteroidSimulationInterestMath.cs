/*
 * Decides on the server whether an asteroid should run in active physics by checking if it comes
 * within an interest window of any source during a short lookahead. The array overload turns each
 * source into relative position and velocity and calls the per-source overload, stopping at the
 * first match. The per-source test moves the relative motion forward to its closest approach,
 * limited to between now and the lookahead. It then compares that distance to a window built from
 * view size, weapon range, a hysteresis extra and both radii. Callers pass whether the asteroid is
 * already active, which picks the deactivation multiplier instead of the activation one.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Transforms;

namespace EVTATOR
{
    /// <summary>
    /// Server-only решение, активен ли астероид в физической симуляции.
    /// Активация и деактивация используют разные множители обзора (гистерезис);
    /// относительное движение учитывается по ближайшему сближению в пределах lookahead.
    /// </summary>
    public static class AsteroidSimulationInterestMath
    {
        /// <summary>
        /// World indices that callers can pair with the decision: 0 for active simulation, 1 for
        /// dormant asteroids.
        /// </summary>
        public const uint ActivePhysicsWorldIndex = 0;
        public const uint DormantPhysicsWorldIndex = 1;

        /// <summary>
        /// Радиус интереса — большее из окна обзора и дальности оружия
        /// (плюс надбавка гистерезиса для уже активных), плюс радиусы источника и астероида.
        /// </summary>
        public static bool ShouldBeActive(
            float3 relativePosition,
            float3 relativeVelocity,
            float sourceViewSize,
            float sourceWeaponRange,
            float sourceRadius,
            float asteroidRadius,
            bool alreadyActive,
            in AsteroidSimulationInterestConfig config)
        {
            // Already-active asteroids use the deactivation multiplier and inactive ones the
            // activation multiplier, so any gap between the two keeps an asteroid near the edge
            // from switching on every check.
            float multiplier = alreadyActive
                ? config.DeactivationViewMultiplier
                : config.ActivationViewMultiplier;
            float safeViewSize = math.max(0f, sourceViewSize);
            float activationViewMultiplier = math.max(
                0f,
                config.ActivationViewMultiplier);
            // Negative view sizes and multipliers are clamped to zero, so bad config shrinks the
            // window instead of flipping its sign.
            float viewWindow = safeViewSize * math.max(0f, multiplier);
            // The extra for active asteroids is view size times the excess of the deactivation
            // multiplier over the activation one, or zero if that excess is negative; for example,
            // view 100 with multipliers 1.0 and 1.5 gives 50.
            float hysteresisView = alreadyActive
                ? safeViewSize * math.max(
                    0f,
                    config.DeactivationViewMultiplier - activationViewMultiplier)
                : 0f;
            float currentCombatWindow = math.max(0f, sourceWeaponRange)
                + hysteresisView;
            // Takes the larger of view window and combat window, then adds both radii so surfaces
            // rather than centres are compared; for example, view 100, weapon 80 and radii 5 and
            // 10 give 115.
            float localWindow = math.max(viewWindow, currentCombatWindow)
                + math.max(0f, sourceRadius)
                + math.max(0f, asteroidRadius);
            float speedSquared = math.lengthsq(relativeVelocity);
            float lookaheadSeconds = math.max(
                0f,
                config.RelativeMotionLookaheadSeconds);
            // Time of closest approach is -dot(p, v) / |v|², clamped to [0, lookahead]. A receding
            // asteroid gets 0, so its current distance is used, and zero speed skips the division.
            // For example, p = (100, 0) and v = (-20, 0) give 5 s, which a 3 s lookahead caps at
            // 3.
            float closestFraction = speedSquared > 0f
                ? math.clamp(
                    -math.dot(relativePosition, relativeVelocity) / speedSquared,
                    0f,
                    lookaheadSeconds)
                : 0f;
            float3 closestRelativePosition = relativePosition
                + relativeVelocity * closestFraction;
            // Squared lengths avoid a square root, and the boundary counts as inside.
            return math.lengthsq(closestRelativePosition)
                <= localWindow * localWindow;
        }

        /// <summary>Вариант без дальности оружия.</summary>
        public static bool ShouldBeActive(
            float3 relativePosition,
            float3 relativeVelocity,
            float sourceViewSize,
            float sourceRadius,
            float asteroidRadius,
            bool alreadyActive,
            in AsteroidSimulationInterestConfig config)
        {
            // With weapon range 0, the combat window is only the hysteresis extra.
            return ShouldBeActive(
                relativePosition,
                relativeVelocity,
                sourceViewSize,
                0f,
                sourceRadius,
                asteroidRadius,
                alreadyActive,
                in config);
        }

        /// <summary>
        /// Активен, если активен хотя бы для одного источника; без источников — false.
        /// </summary>
        public static bool ShouldBeActive(
            in NativeArray<AsteroidSimulationInterestSource> sources,
            float3 asteroidPosition,
            float3 asteroidVelocity,
            float asteroidRadius,
            bool alreadyActive,
            in AsteroidSimulationInterestConfig config)
        {
            // Returns true for the first source that wants the asteroid, and an empty array falls
            // through to false. Source order only changes how early the loop exits.
            for (int index = 0; index < sources.Length; index++)
            {
                AsteroidSimulationInterestSource source = sources[index];
                if (ShouldBeActive(
                    asteroidPosition - source.Position,
                    asteroidVelocity - source.Velocity,
                    source.ViewSize,
                    source.WeaponRange,
                    source.CollisionRadius,
                    asteroidRadius,
                    alreadyActive,
                    in config))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
