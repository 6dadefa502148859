using Unity.Mathematics;

namespace EVTATOR
{
    /// <summary>
    /// Deterministic pacing for salvos of one or more shots.
    /// </summary>
    public static class WeaponSalvoMath
    {
        /// <summary>
        /// Starts a salvo when triggered after the cooldown has run out,
        /// releases its shots at the configured spacing and starts the reload
        /// cooldown after the last shot. Returns the number of shots released
        /// in this frame.
        /// </summary>
        public static int Advance(
            ref WeaponSalvoState salvo,
            ref WeaponCooldown cooldown,
            WeaponSalvoConfig config,
            float reloadSeconds,
            float deltaSeconds,
            bool trigger,
            out byte firstShotIndex)
        {
            firstShotIndex = salvo.NextShotIndex;
            if (salvo.ShotsRemaining == 0)
            {
                cooldown.Remaining = math.max(0f, cooldown.Remaining - deltaSeconds);
                if (!trigger || cooldown.Remaining > 0f) return 0;
                salvo.ShotsRemaining = (byte)math.clamp((int)config.ShotCount, 1, 32);
                salvo.NextShotIndex = 0;
                salvo.NextShotSeconds = 0f;
                firstShotIndex = 0;
            }
            else
                salvo.NextShotSeconds -= deltaSeconds;

            var shots = 0;
            while (salvo.ShotsRemaining > 0 && salvo.NextShotSeconds <= 0f)
            {
                shots++;
                salvo.ShotsRemaining--;
                salvo.NextShotIndex++;
                if (salvo.ShotsRemaining == 0)
                {
                    cooldown.Remaining = math.max(0.01f, reloadSeconds);
                    salvo.NextShotSeconds = 0f;
                }
                else salvo.NextShotSeconds += math.max(0f, config.ShotSpacingSeconds);
            }
            return shots;
        }

        public static float2 ApplyFan(float2 direction, float fanRadians, int shotIndex, int shotCount)
        {
            var forward = math.normalizesafe(direction, new float2(0f, 1f));
            if (shotCount <= 1 || fanRadians <= 0f) return forward;
            var angle = math.lerp(-fanRadians * 0.5f, fanRadians * 0.5f,
                (float)shotIndex / (shotCount - 1));
            math.sincos(angle, out var sine, out var cosine);
            return new float2(forward.x * cosine - forward.y * sine,
                forward.x * sine + forward.y * cosine);
        }
    }
}
