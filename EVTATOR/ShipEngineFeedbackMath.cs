/*
 * Converts a ship's linear and angular thrust into normalized engine demand in [0, 1], smooths
 * demand over time, and maps the result to engine volume and pitch. Every input passes through
 * finite-checking helpers, so NaN or infinite values count as 0 instead of spreading into the
 * output. The functions keep no state: the caller passes in the current smoothed demand and stores
 * what is returned.
 */
using Unity.Burst;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Детерминированный mapping fixed simulation state в presentation-only adapters.
    /// Он не читает Time.time/Input и не пишет в ECS.
    /// </summary>
    public static class ShipEngineFeedbackMath
    {
        /// <summary>
        /// Each role set in the flags reads the thrust component pointing its way, clamped to [0,
        /// 1], and the largest value wins; thrust in the opposite direction clamps to 0. Example:
        /// Forward | TurnClockwise with thrust (0.3, 0.8) and angular -0.5 gives max(0.8, 0.5) =
        /// 0.8.
        /// </summary>
        public static float GetRoleDemand(
            EngineExhaustRole roles,
            Unity.Mathematics.float2 linearThrust,
            float angularThrust)
        {
            float demand = 0f;
            if ((roles & EngineExhaustRole.Forward) != 0)
            {
                demand = math.max(demand, SaturateFinite(linearThrust.y));
            }
            if ((roles & EngineExhaustRole.Backward) != 0)
            {
                demand = math.max(demand, SaturateFinite(-linearThrust.y));
            }
            if ((roles & EngineExhaustRole.StrafeLeft) != 0)
            {
                demand = math.max(demand, SaturateFinite(-linearThrust.x));
            }
            if ((roles & EngineExhaustRole.StrafeRight) != 0)
            {
                demand = math.max(demand, SaturateFinite(linearThrust.x));
            }
            if ((roles & EngineExhaustRole.TurnClockwise) != 0)
            {
                demand = math.max(demand, SaturateFinite(-angularThrust));
            }
            if ((roles & EngineExhaustRole.TurnCounterClockwise) != 0)
            {
                demand = math.max(demand, SaturateFinite(angularThrust));
            }
            return demand;
        }

        public static float GetEngineDemand(
            Unity.Mathematics.float2 linearThrust,
            float angularThrust)
        {
            return math.max(GetLinearDemand(linearThrust), GetAngularDemand(angularThrust));
        }

        /// <summary>
        /// Each axis is clamped to [-1, 1] before taking the length, and the length is capped at 1.
        /// So (0.3, 0.4) gives 0.5, while (1, 1) gives 1.41, which is capped to 1.
        /// </summary>
        public static float GetLinearDemand(Unity.Mathematics.float2 linearThrust)
        {
            return math.saturate(math.length(new Unity.Mathematics.float2(
                ClampFiniteSigned(linearThrust.x),
                ClampFiniteSigned(linearThrust.y))));
        }

        public static float GetAngularDemand(float angularThrust)
        {
            return SaturateFinite(math.abs(angularThrust));
        }

        /// <summary>
        /// Approaches the target exponentially, using attackSeconds when rising and releaseSeconds
        /// when falling. Example: current 0, target 1, attack 0.1 s and delta 0.02 s give alpha =
        /// e^-0.2 ≈ 0.82 and a result of 0.18. A non-positive or non-finite delta keeps current,
        /// and a non-positive or non-finite time constant jumps straight to target.
        /// </summary>
        public static float SmoothDemand(
            float current,
            float target,
            float attackSeconds,
            float releaseSeconds,
            float deltaSeconds)
        {
            current = SaturateFinite(current);
            target = SaturateFinite(target);
            if (!math.isfinite(deltaSeconds) || deltaSeconds <= 0f)
            {
                return current;
            }

            float tau = target > current ? attackSeconds : releaseSeconds;
            if (!math.isfinite(tau) || tau <= 0f)
            {
                return target;
            }
            float alpha = math.exp(-deltaSeconds / tau);
            return math.lerp(target, current, alpha);
        }

        public static void GetAudioParameters(
            float shapedDemand,
            float idleVolume,
            float idlePitch,
            float maximumPitch,
            out float volume,
            out float pitch)
        {
            float demand = SaturateFinite(shapedDemand);
            float idle = SaturateFinite(idleVolume);
            float minimumPitch = NonNegativeFinite(idlePitch);
            // A maximum pitch below the idle pitch is raised to it, so pitch never falls below
            // idle as demand grows. Example: idle volume 0.2 at demand 0.5 gives volume 0.6.
            float maxPitch = math.max(minimumPitch, NonNegativeFinite(maximumPitch));
            volume = math.lerp(idle, 1f, demand);
            pitch = math.lerp(minimumPitch, maxPitch, demand);
        }

        public static void GetAudioParameters(
            float shapedLinearDemand,
            float shapedAngularDemand,
            float idleVolume,
            float turnMaximumVolume,
            float idlePitch,
            float maximumPitch,
            out float volume,
            out float pitch)
        {
            float linear = SaturateFinite(shapedLinearDemand);
            float angular = SaturateFinite(shapedAngularDemand);
            float idle = SaturateFinite(idleVolume);
            // Turning alone can raise volume only to turnMaximumVolume, which is kept within
            // [idle, 1], while pitch follows the larger of the two demands. Example: idle 0.2,
            // turn maximum 0.5, linear 0 and angular 1 give volume 0.5 and full maximum pitch.
            float turnVolumeCeiling = math.clamp(NonNegativeFinite(turnMaximumVolume), idle, 1f);
            float linearVolume = math.lerp(idle, 1f, linear);
            float angularVolume = math.lerp(idle, turnVolumeCeiling, angular);
            float minimumPitch = NonNegativeFinite(idlePitch);
            float maxPitch = math.max(minimumPitch, NonNegativeFinite(maximumPitch));
            volume = math.max(linearVolume, angularVolume);
            pitch = math.lerp(minimumPitch, maxPitch, math.max(linear, angular));
        }

        private static float SaturateFinite(float value)
        {
            return math.isfinite(value) ? math.saturate(value) : 0f;
        }

        private static float ClampFiniteSigned(float value)
        {
            return math.isfinite(value) ? math.clamp(value, -1f, 1f) : 0f;
        }

        private static float NonNegativeFinite(float value)
        {
            return math.isfinite(value) ? math.max(0f, value) : 0f;
        }
    }
}
