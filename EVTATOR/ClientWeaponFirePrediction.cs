using Unity.Mathematics;

namespace EVTATOR
{
    /// <summary>
    /// Produces the presentation-only firing timeline used while waiting for the server.
    /// </summary>
    public static class ClientWeaponFirePrediction
    {
        public static bool Update(bool isFiring, float fireInterval, float deltaTime, ref float cooldown)
        {
            // The cooldown decays even while not firing and never goes below 0. A negative
            // deltaTime is ignored.
            cooldown = math.max(0f, cooldown - math.max(0f, deltaTime));
            if (!isFiring || cooldown > 0f)
            {
                return false;
            }

            // Leftover time is discarded. With cooldown 0.05 and delta 0.1, a shot fires and the
            // cooldown becomes the full interval. The 0.01 s floor keeps the cooldown positive.
            cooldown = math.max(0.01f, fireInterval);
            return true;
        }

        /// <summary>
        /// Remote projectiles render without a prediction, so their authoritative replicated muzzle is the only visual.
        /// Automatic-aim projectiles are never predicted and retain the same replicated cue for every viewer.
        /// </summary>
        public static bool ShouldSpawnAuthoritativeMuzzle(
            bool isNewProjectile,
            bool isLocallyOwned,
            bool usesAutomaticAim)
        {
            return isNewProjectile && (!isLocallyOwned || usesAutomaticAim);
        }

        public static bool ShouldPredictProjectile(float aimErrorDegrees)
        {
            // The aim error is given in degrees, but the check takes radians.
            return ClientProjectilePrediction.CanMatchAngularError(math.radians(aimErrorDegrees));
        }
    }
}
