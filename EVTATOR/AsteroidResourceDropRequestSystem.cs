/*
 * Turns asteroid destruction events into pickup spawn requests in the server or default simulation
 * world. Each update it reads the singleton DestructionEvent buffer after DeathSystem has run. It
 * keeps only asteroid events whose destroyed entity carries a usable AsteroidResourceDrop. For
 * each of those it appends one ResourceDropRequest to a singleton buffer, and
 * ResourcePickupSpawnSystem runs after this system.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Transforms;

namespace EVTATOR
{
    [BurstCompile]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(DeathSystem))]
    [UpdateBefore(typeof(ResourcePickupSpawnSystem))]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation, WorldSystemFilterFlags.Default)]
    public partial struct AsteroidResourceDropRequestSystem : ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<CombatEventStreamTag>();
            // The system skips its update until entities with both types exist, so the singleton
            // lookups in OnUpdate have something to find.
            state.RequireForUpdate<ResourceDropRequest>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            var events = SystemAPI.GetSingletonBuffer<DestructionEvent>();
            var requests = SystemAPI.GetSingletonBuffer<ResourceDropRequest>();
            var dropLookup = SystemAPI.GetComponentLookup<AsteroidResourceDrop>(true);
            var multiplierLookup = SystemAPI.GetComponentLookup<LastDamageResourceYieldMultiplier>(true);

            for (var i = 0; i < events.Length; i++)
            {
                var destructionEvent = events[i];
                // Skips non-asteroid events and any destroyed entity with no drop data, no prefab,
                // or a zero or negative count or value, so no empty request is ever queued.
                if (destructionEvent.TargetKind != DestructionTargetKind.Asteroid ||
                    !dropLookup.TryGetComponent(destructionEvent.DestroyedEntity, out var drop) ||
                    drop.PickupPrefab == Entity.Null ||
                    drop.Count <= 0 ||
                    drop.ValuePerPickup <= 0) continue;

                // An entity without a yield multiplier drops at the base rate of 1.
                var efficiency = multiplierLookup.TryGetComponent(destructionEvent.DestroyedEntity, out var multiplier)
                    ? multiplier.Value
                    : 1f;
                // The random seed hashes the entity's index, version and position, so the same
                // destroyed entity at the same spot always yields the same seed.
                requests.Add(new ResourceDropRequest
                {
                    PickupPrefab = drop.PickupPrefab,
                    PreferredOwner = destructionEvent.SourceOwner,
                    VisualDefinitionId = drop.VisualDefinitionId,
                    Position = destructionEvent.Position,
                    ScatterRadius = math.max(0f, drop.ScatterRadius),
                    Count = CalculatePickupCount(drop.Count, efficiency),
                    ValuePerPickup = drop.ValuePerPickup,
                    RandomSeed = math.hash(new uint3(
                        (uint)destructionEvent.DestroyedEntity.Index,
                        (uint)destructionEvent.DestroyedEntity.Version,
                        math.hash(destructionEvent.Position)))
                });
            }
        }

        /// <summary>
        /// A negative base count is clamped to 0 and a multiplier below 1 is raised to 1, so yield
        /// never falls below the base. For example, base 3 at 1.4 gives 4.2, which rounds to 4,
        /// while 0.5 gives 3. The min with int.MaxValue caps very large products before the int
        /// cast.
        /// </summary>
        internal static int CalculatePickupCount(int baseCount, float yieldMultiplier) =>
            (int)math.min(math.round(math.max(0, baseCount) * math.max(1f, yieldMultiplier)), int.MaxValue);
    }
}
