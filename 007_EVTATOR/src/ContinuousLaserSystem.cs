using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;

namespace EVTATOR
{
    [BurstCompile]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(FollowOwnerRotationSystem))]
    [UpdateAfter(typeof(AiWeaponFireGateSystem))]
    [UpdateBefore(typeof(HealthSystem))]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    public partial struct ContinuousLaserSystem : ISystem
    {
        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<CombatEventStreamTag>();
            state.RequireForUpdate<ContinuousLaserConfig>();
            state.RequireForUpdate<InteractionRulesConfig>();
            state.RequireForUpdate<PhysicsWorldSingleton>();
        }

        /// <summary>
        /// Damage for one or more ticks: DPS times tick interval times tick count, scaled by
        /// distance falloff and contact ramp. Example: 100 DPS, 0.1s interval, at falloff 0.5 with
        /// minimum 0.4 gives multiplier 0.7, so 7 damage per tick.
        /// </summary>
        public static float CalculateTickDamage(ContinuousLaserConfig config, float distance, float contactSeconds, int tickCount = 1)
        {
            float maximumRange = math.max(0.01f, config.MaximumRange);
            float falloffStart = math.clamp(config.FalloffStartDistance, 0.0f, maximumRange);
            // When falloff starts at maximum range, falloff jumps from none to full at that range
            // instead of dividing by zero.
            float falloff = maximumRange > falloffStart
                ? math.saturate((distance - falloffStart) / (maximumRange - falloffStart))
                : distance >= maximumRange ? 1.0f : 0.0f;
            float distanceMultiplier = math.lerp(1.0f, math.saturate(config.MinimumDamageMultiplier), falloff);
            // A zero or negative ramp duration means full damage from the first contact.
            float ramp = config.ContactRampDuration > 0.0f
                ? math.saturate(contactSeconds / config.ContactRampDuration)
                : 1.0f;
            float contactMultiplier = math.lerp(math.saturate(config.InitialContactDamageMultiplier), 1.0f, ramp);
            return math.max(0.0f, config.DamagePerSecond)
                * math.max(0.01f, config.DamageTickInterval)
                * math.max(1, tickCount)
                * distanceMultiplier
                * contactMultiplier;
        }

        private static void ResetInactive(ref ContinuousLaserState state, float tickInterval)
        {
            state.ContactTarget = Entity.Null;
            state.ContactSeconds = 0.0f;
            // Clamped like the damage interval so a restarted beam never waits a zero-length tick.
            state.TickRemaining = math.max(0.01f, tickInterval);
            state.IsFiring = 0;
            state.HasContact = 0;
        }
    }
}
