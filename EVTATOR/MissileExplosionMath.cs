using Unity.Mathematics;

namespace EVTATOR
{
    public static class MissileExplosionMath
    {
        /// <summary>Whether the missile still has health left after the pending
        /// interception damage, so it goes on to detonate.</summary>
        public static bool ShouldDetonate(float currentHealth, float pendingInterceptionDamage)
        {
            return currentHealth > 0f && pendingInterceptionDamage < currentHealth;
        }

        public static float DamageAtDistance(float baseDamage, float distance, float radius, float edgeFraction)
        {
            if (radius <= 0f || baseDamage <= 0f) return 0f;
            return baseDamage * math.lerp(1f, math.saturate(edgeFraction),
                math.saturate(distance / radius));
        }
    }
}
