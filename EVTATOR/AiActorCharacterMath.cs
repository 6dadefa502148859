using Unity.Mathematics;

namespace EVTATOR
{
    /// <summary>
    /// Rolls an AI actor's personality from its configured ranges.
    /// </summary>
    public static class AiActorCharacterMath
    {
        /// <summary>
        /// The same seed and ranges always give the same character. A zero seed is replaced,
        /// since the random generator does not accept it.
        /// </summary>
        public static AiActorCharacter Create(uint seed, AiActorCharacterRanges ranges)
        {
            var random = new Random(seed == 0u ? 1u : seed);
            return new AiActorCharacter
            {
                OrbitDirection = random.NextBool() ? 1f : -1f,
                OrbitPhaseRadians = random.NextFloat(0f, math.PI * 2f),
                ReactionDelaySeconds = math.max(0f, Roll(ref random, ranges.ReactionDelaySeconds)),
                PreferredDistanceOffset = Roll(ref random, ranges.PreferredDistanceOffset),
                OrbitalBias = Roll(ref random, ranges.OrbitalBias),
                TargetCommitmentSeconds = math.max(0f, Roll(ref random, ranges.TargetCommitmentSeconds))
            };
        }

        private static float Roll(ref Random random, float2 range)
        {
            float minimum = math.min(range.x, range.y);
            float maximum = math.max(range.x, range.y);
            return minimum < maximum ? random.NextFloat(minimum, maximum) : minimum;
        }
    }
}
