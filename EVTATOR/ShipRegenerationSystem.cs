/*
 * Heals damaged ships a little each server simulation frame, running before the health system. It
 * first copies base safe zones into a fixed-capacity list, storing each zone's xy position, a
 * radius clamped to at least zero, a multiplier clamped to at least one, and its team. It then
 * heals each living, damaged ship by a percentage of its maximum health per second. That rate is
 * scaled by the strongest multiplier among the zones of the ship's own team that contain it.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

namespace EVTATOR
{
    [BurstCompile]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateBefore(typeof(HealthSystem))]
    public partial struct ShipRegenerationSystem : ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // Updates are skipped while no entity has a ShipTag.
            state.RequireForUpdate<ShipTag>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            float deltaTime = state.WorldUnmanaged.Time.DeltaTime;
            // A zero or negative step would heal nothing or lower health, so the frame is skipped.
            if (deltaTime <= 0f)
            {
                return;
            }

            FixedList128Bytes<SafeZoneSample> safeZones = default;
            foreach ((RefRO<LocalTransform> transform,
                      RefRO<BaseSafeZone> safeZone,
                      RefRO<TeamId> team) in
                     SystemAPI.Query<RefRO<LocalTransform>, RefRO<BaseSafeZone>, RefRO<TeamId>>()
                         .WithAll<BaseTag>())
            {
                // The fixed list cannot grow, so bases beyond its capacity are ignored rather than
                // overflowing it.
                if (safeZones.Length >= safeZones.Capacity)
                {
                    break;
                }

                safeZones.Add(new SafeZoneSample
                {
                    Position = transform.ValueRO.Position.xy,
                    Radius = math.max(0f, safeZone.ValueRO.Radius),
                    RegenerationMultiplier = math.max(1f, safeZone.ValueRO.RegenerationMultiplier),
                    Team = team.ValueRO.Value
                });
            }

            foreach ((RefRW<Health> health,
                      RefRO<ShipRegeneration> regeneration,
                      RefRO<TeamId> team,
                      RefRO<LocalTransform> transform) in
                     SystemAPI.Query<RefRW<Health>, RefRO<ShipRegeneration>, RefRO<TeamId>, RefRO<LocalTransform>>()
                         .WithAll<ShipTag>())
            {
                float maximum = math.max(0f, health.ValueRO.Maximum);
                // Dead ships are not revived, and ships already at full health are left alone.
                if (health.ValueRO.Current <= 0f || health.ValueRO.Current >= maximum)
                {
                    continue;
                }

                float multiplier = 1f;
                for (int index = 0; index < safeZones.Length; index++)
                {
                    SafeZoneSample sample = safeZones[index];
                    // Zones with team 0 heal no ship, not even a ship whose team is also 0.
                    if (sample.Team != team.ValueRO.Value || sample.Team == 0)
                    {
                        continue;
                    }

                    if (math.distancesq(transform.ValueRO.Position.xy, sample.Position) <=
                        sample.Radius * sample.Radius)
                    {
                        // Overlapping zones do not stack: the largest multiplier wins. The floor
                        // of 1 set during sampling means a zone never slows healing.
                        multiplier = math.max(multiplier, sample.RegenerationMultiplier);
                    }
                }

                // For example, a maximum of 200 with PercentPerSecond 5 gives 10 per second.
                // Inside a zone with multiplier 2 and a deltaTime of 0.5, the ship heals 10.
                float amount = maximum * math.max(0f, regeneration.ValueRO.PercentPerSecond) * 0.01f;
                health.ValueRW.Current = math.min(
                    maximum,
                    health.ValueRO.Current + amount * multiplier * deltaTime);
            }
        }

        private struct SafeZoneSample
        {
            public float2 Position;
            public float Radius;
            public float RegenerationMultiplier;
            public byte Team;
        }
    }
}
