/*
 * Runs each server simulation tick and raises each actor's stored peak resource count to its
 * current ActorResources value when that value is higher. It is ordered after the pickup and
 * reward systems, so resources gained earlier in the same tick count toward the peak.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;

namespace EVTATOR
{
    [BurstCompile]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(ResourcePickupSystem))]
    [UpdateAfter(typeof(PlayerResourceRewardSystem))]
    public partial struct PlayerSessionStatisticsSystem : ISystem
    {
        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            foreach (var actor in SystemAPI.Query<
                RefRO<ActorResources>,
                RefRW<PlayerSessionMatchStatistics>>())
            {
                var resources = actor.Item1;
                var statistics = actor.Item2;
                // The new peak is never below the old peak or below zero. For example, a peak of 5
                // with a balance of -3 stays 5, and with a balance of 8 becomes 8.
                statistics.ValueRW.PeakResources = math.max(
                    statistics.ValueRO.PeakResources,
                    math.max(0, resources.ValueRO.Value));
            }
        }
    }
}
