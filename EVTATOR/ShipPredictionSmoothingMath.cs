/*
 * Builds NetCode's smoothing parameters from a ship's collision radius.
 */
using Unity.Mathematics;
using Unity.NetCode;

namespace EVTATOR
{
    using static math;

    // Scales NetCode's default smoothing correction step and snap distance with the ship's
    // collision radius.
    public static class ShipPredictionSmoothingMath
    {
        private const float CorrectionPerSnapshotRadiusFraction = 0.08f;
        private const float MaximumSmoothErrorRadiusFraction = 1.5f;

        public static DefaultSmoothingActionUserParams Create(float collisionRadius)
        {
            // The floor keeps both values positive for zero or negative radii; a radius of 2 gives
            // delta 0.16 and maxDist 3.
            float radius = max(0.01f, collisionRadius);
            return new DefaultSmoothingActionUserParams
            {
                delta = radius * CorrectionPerSnapshotRadiusFraction,
                maxDist = radius * MaximumSmoothErrorRadiusFraction
            };
        }
    }
}
