/*
 * Kinetic weapon and projectile data. It holds per-definition base stats on the weapon, launch
 * settings replicated from weapon child entities, and each projectile's motion, lifetime, impulse
 * and source records. The components marked SendDataForChildEntity replicate even from child
 * entities. KineticWeaponBaseStats and ProjectilePreviousPosition carry no GhostField and stay
 * local.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;

namespace EVTATOR
{
    /// <summary>
    /// Definition-stable kinetic-weapon cadence assigned to weapon child archetypes.
    /// Merchant upgrades are owner/session state; this component must never be
    /// mutated to imply that a replicated weapon child belongs specifically to an
    /// individual player.
    /// </summary>
    public struct KineticWeaponBaseStats : IComponentData
    {
        public float FireInterval;
        public float ProjectileSpeed;
        public float ProjectileLifetime;
        public float ProjectileDamage;
    }

    /// <summary>
    /// Velocity is planar (float2), while the position fields in this file are float3.
    /// </summary>
    public struct ProjectileVelocity : IComponentData
    {
        [GhostField]
        public float2 Value;
    }

    public struct ProjectileLifetime : IComponentData
    {
        [GhostField]
        public float Remaining;
    }

    [GhostComponent(SendDataForChildEntity=true)]
    public struct ProjectileLaunchSpeed : IComponentData
    {
        [GhostField]
        public float Value;
    }

    [GhostComponent(SendDataForChildEntity=true)]
    public struct ProjectileLifetimeConfig : IComponentData
    {
        [GhostField]
        public float Seconds;
    }

    [GhostComponent(SendDataForChildEntity=true)]
    public struct ProjectileCollisionRadiusConfig : IComponentData
    {
        [GhostField]
        public float Value;
    }

    public struct ProjectileImpactImpulse : IComponentData
    {
        [GhostField]
        public float Value;
    }

    public struct ProjectilePreviousPosition : IComponentData
    {
        public float3 Value;
    }

    /// <summary>
    /// An Entity GhostField travels as a ghost reference, so on a client it resolves only when the
    /// referenced entity is a ghost that client has received.
    /// </summary>
    public struct ProjectileSourceOwner : IComponentData
    {
        [GhostField]
        public Entity Value;
    }

    /// <summary>
    /// Identifies the weapon indirectly, as its owner plus an integer index, rather than by the
    /// weapon entity itself.
    /// </summary>
    public struct ProjectileSourceWeapon : IComponentData
    {
        [GhostField]
        public Entity Owner;

        [GhostField]
        public int LinkedEntityIndex;
    }
}
