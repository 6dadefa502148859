/*
 * Runs on the server after resource pickups and rewards have been applied. Each frame it
 * recomputes every player's level from their current resource total, then sets their unspent
 * upgrade points to that level minus the points already spent on upgrade ranks.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace EVTATOR
{
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(ResourcePickupSystem))]
    [UpdateAfter(typeof(PlayerResourceRewardSystem))]
    public partial struct PlayerLevelSystem : ISystem
    {
        public void OnCreate(ref SystemState state)
        {
            // Without the progression config singleton the system never updates, so the
            // GetSingleton call below cannot fail for a missing config.
            state.RequireForUpdate<LevelProgressionConfig>();
        }

        public void OnUpdate(ref SystemState state)
        {
            LevelProgressionConfig progression = SystemAPI
                .GetSingleton<LevelProgressionConfig>();

            foreach (var (sourceResources, level, ranks) in
                     SystemAPI.Query<RefRO<ActorResources>,
                     RefRW<PlayerLevelState>,
                     DynamicBuffer<PlayerUpgradeRank>>())
            {
                int calculatedLevel = progression.CalculateLevel(
                    sourceResources.ValueRO.Value);
                int spent = PlayerUpgradeRules.CountSpentPoints(ranks);

                level.ValueRW.Level = calculatedLevel;
                // Clamped at zero so a lower level never shows negative points. For example, level
                // 3 with 5 points spent gives 0, not -2.
                level.ValueRW.UnspentPoints = math.max(0, calculatedLevel - spent);
            }
        }
    }
}
