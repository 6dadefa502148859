/*
 * Turns thrust into target strengths for the exhaust's core, plume and spark layers. Each maneuver
 * group (forward, backward, strafe, turn) takes the role demand restricted to this exhaust's
 * roles, then shapes it by the curve and weights it. Each layer keeps the largest value across
 * groups, so the groups never add up. Inputs are sanitised throughout: non-finite values become 0
 * and the rest are clamped to 0..1.
 */
using Unity.Mathematics;
using UnityEngine;

namespace EVTATOR
{
    public static class EngineExhaustVfxMath
    {
        public static EngineExhaustLayerDemand GetLayerDemand(EngineExhaustRole roles,
            float2 linearThrust, float angularThrust, EngineExhaustVfxTuning tuning,
            AnimationCurve thrustCurve = null)
        {
            float core = 0f;
            float plume = 0f;
            float sparks = 0f;

            Accumulate(ShipEngineFeedbackMath.GetRoleDemand(
                roles & EngineExhaustRole.Forward, linearThrust, angularThrust),
                tuning.Forward, tuning, thrustCurve, ref core, ref plume, ref sparks);
            Accumulate(ShipEngineFeedbackMath.GetRoleDemand(
                roles & EngineExhaustRole.Backward, linearThrust, angularThrust),
                tuning.Backward, tuning, thrustCurve, ref core, ref plume, ref sparks);
            Accumulate(ShipEngineFeedbackMath.GetRoleDemand(
                roles & (EngineExhaustRole.StrafeLeft | EngineExhaustRole.StrafeRight),
                linearThrust, angularThrust),
                tuning.Strafe, tuning, thrustCurve, ref core, ref plume, ref sparks);
            // Only turning passes a deadzone. With a threshold of 0.1, demand 0.55 maps to (0.55 -
            // 0.1) / 0.9 = 0.5.
            Accumulate(ApplyDeadzone(
                ShipEngineFeedbackMath.GetRoleDemand(
                    roles & (EngineExhaustRole.TurnClockwise | EngineExhaustRole.TurnCounterClockwise),
                    linearThrust, angularThrust),
                tuning.TurnActivationThreshold),
                tuning.Turn, tuning, thrustCurve, ref core, ref plume, ref sparks);

            return new EngineExhaustLayerDemand(core, plume, sparks);
        }

        public static float ShapeVisibleDemand(float demand, float minimumVisible, float exponent)
        {
            demand = FiniteSaturated(demand);
            // Zero stays zero, but any positive demand is lifted to at least the floor. Demand
            // 0.25 with floor 0.22 and exponent 0.65 gives 0.22 + 0.78 × 0.41 ≈ 0.54.
            if (demand <= 0f) return 0f;
            float floor = FiniteSaturated(minimumVisible);
            // A non-finite or non-positive exponent falls back to 1, which is linear.
            float power = math.isfinite(exponent) && exponent > 0f ? exponent : 1f;
            return math.lerp(floor, 1f, math.pow(demand, power));
        }

        private static float ApplyDeadzone(float demand, float threshold)
        {
            demand = FiniteSaturated(demand);
            // Capped at 0.999 so the divisor below is at least 0.001.
            threshold = math.min(FiniteSaturated(threshold), 0.999f);
            if (demand <= threshold) return 0f;
            return math.saturate((demand - threshold) / (1f - threshold));
        }

        private static void Accumulate(float demand, EngineExhaustLayerWeights weights, EngineExhaustVfxTuning tuning,
            AnimationCurve thrustCurve, ref float core, ref float plume, ref float sparks)
        {
            demand = FiniteSaturated(demand);
            // The curve's output is clamped too, so a curve that overshoots 0..1 stays in range.
            float shapedDemand = thrustCurve != null ? FiniteSaturated(thrustCurve.Evaluate(demand)) : demand;
            float coreDemand = ShapeVisibleDemand(
                shapedDemand, tuning.CoreMinimumVisible, tuning.VisibilityExponent);
            float plumeDemand = ShapeVisibleDemand(
                shapedDemand, tuning.PlumeMinimumVisible, tuning.VisibilityExponent);
            core = math.max(core, coreDemand * FiniteSaturated(weights.Core));
            plume = math.max(plume, plumeDemand * FiniteSaturated(weights.Plume));

            float threshold = math.min(FiniteSaturated(tuning.SparkThreshold), 0.999f);
            // Sparks skip the visibility floor and rise linearly above the threshold. With a
            // threshold of 0.55, shaped demand 0.775 gives 0.5, and anything at or below 0.55
            // gives 0.
            float sparkDemand = math.saturate((shapedDemand - threshold) / (1f - threshold));
            sparks = math.max(sparks, sparkDemand * FiniteSaturated(weights.Sparks));
        }

        private static float FiniteSaturated(float value)
        {
            return math.isfinite(value) ? math.saturate(value) : 0f;
        }
    }
}
