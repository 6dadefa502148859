using Unity.Mathematics;

namespace EVTATOR
{
    /// <summary>
    /// Keeps AI combat inside what the AI can see: target acquisition and retention, and the
    /// distance an AI ship fights at, reach at most the view size times 1.25.
    /// </summary>
    public static class AiCombatVisibilityMath
    {
        public const float TargetingRadiusPerViewSize = 1.25f;

        /// <summary>
        /// A non-positive view size gives 0, which callers read as no cap.
        /// </summary>
        public static float CalculateTargetingRadius(float viewSize)
        {
            return math.max(0f, viewSize) * TargetingRadiusPerViewSize;
        }

        /// <summary>
        /// Caps a range at the targeting radius of the view size; without a radius the range is
        /// returned unchanged.
        /// </summary>
        public static float ClampRange(float range, float viewSize)
        {
            float radius = CalculateTargetingRadius(viewSize);
            return radius > 0f ? math.min(range, radius) : range;
        }
    }
}
