/*
 * Each server tick, a parallel job turns the impulse collected on every entity that has a
 * velocity, an impulse accumulator and a collision mass into a change of linear velocity. The
 * per-tick limit for that change comes from the GameplayBalanceConfig singleton, read in OnUpdate.
 */
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Entities;
using Unity.Physics;
using UnityEngine;

namespace EVTATOR
{
    // Applies the pending weapon impulse as a velocity change limited per tick, then clears the accumulator.
    // Running before DeathSystem in SimulationSystemGroup lets same-tick destruction consume the applied recoil.
    [BurstCompile]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateBefore(typeof(DeathSystem))]
    public partial struct ServerWeaponImpulseApplicationSystem : ISystem
    {
        public void OnCreate(ref SystemState state)
        {
            // The system skips its update until the config singleton exists, so GetSingleton in
            // OnUpdate finds it.
            state.RequireForUpdate<GameplayBalanceConfig>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            GameplayBalanceConfig config = SystemAPI.GetSingleton<GameplayBalanceConfig>();
            state.Dependency = new ApplyJob
            {
                MaximumVelocityDelta = config.MaximumWeaponVelocityDeltaPerTick
            }.ScheduleParallel(state.Dependency);
        }

        [BurstCompile]
        internal partial struct ApplyJob : IJobEntity
        {
            public float MaximumVelocityDelta;

            private void Execute(
                ref PhysicsVelocity velocity,
                ref WeaponImpulseAccumulator accumulator,
                in CollisionMass mass)
            {
                // Only the X and Y velocity components change, and Z is left as it is.
                velocity.Linear.xy += WeaponImpulseMath.CalculateVelocityDelta(
                    accumulator.PendingImpulse,
                    mass.Value,
                    MaximumVelocityDelta);
                // The accumulator is reset whether or not the delta was limited, so each impulse
                // counts in one tick only and none of it carries into the next.
                accumulator.PendingImpulse = default;
            }
        }
    }
}
