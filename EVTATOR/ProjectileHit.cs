using Unity.Entities;
using Unity.Mathematics;

namespace EVTATOR
{
    /// <summary>
    /// One swept projectile hit, queued by ProjectileCollisionSystem and turned into damage, hit
    /// and impulse events once all projectiles have swept.
    /// </summary>
    public struct ProjectileHit
    {
        public Entity Projectile;
        public Entity Target;
        public float3 Position;
        public float2 Impulse;
        public float Damage;
        /// <summary>
        /// 1 when the target takes damage from this projectile.
        /// </summary>
        public byte ApplyDamage;
        /// <summary>
        /// 1 for an explosive projectile, whose damage comes from its explosion instead.
        /// </summary>
        public byte UseExplosion;
    }
}
