/*
 * Allows a transient hit effect only for a non-null fire effect that is not a
 * ContinuousLaserEffectDefinition.
 */
namespace EVTATOR
{
    public static class ClientPresentationVfxPolicy
    {
        public static bool ShouldSpawnTransientHitEffect(WeaponFireEffectDefinition fireEffect)
        {
            return fireEffect != null && !(fireEffect is ContinuousLaserEffectDefinition);
        }
    }
}
