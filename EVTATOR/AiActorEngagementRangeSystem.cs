/*
 * Each server simulation update, collects the targeting acquisition radius of every entity that
 * carries an owner reference and a targeting config, keeps the largest per owner, and writes it
 * into that owner's AiActorEngagementRange. Owners that no such entity points at get 0.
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
    [UpdateAfter(typeof(WeaponEffectiveRangeSystem))]
    [UpdateBefore(typeof(AiActorBrainSystem))]
    public partial struct AiActorEngagementRangeSystem : ISystem
    {
        private NativeParallelHashMap<Entity, float> ownerRanges;

        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<AiActorEngagementRange>();

            ownerRanges = new NativeParallelHashMap<Entity, float>(32, Allocator.Persistent);
        }

        [BurstCompile]
        public void OnDestroy(ref SystemState state)
        {
            if (ownerRanges.IsCreated)
                ownerRanges.Dispose();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            // Cleared before each rebuild so owners whose weapons were removed don't keep last
            // update's range.
            ownerRanges.Clear();

            foreach (var (ownerRef, cfgRef) in SystemAPI.Query<RefRO<WeaponOwner>, RefRO<AiTargetingConfig>>())
            {
                Entity ownerEntity = ownerRef.ValueRO.Value;
                // Negative radii are clamped, so a radius of -3 counts as 0.
                float acquisitionRadius = math.max(0f, cfgRef.ValueRO.AcquisitionRadius);

                if (ownerRanges.TryGetValue(ownerEntity, out float existing))
                {
                    // Several entities sharing one owner resolve to the largest radius, e.g. 5 and
                    // 12 give 12.
                    ownerRanges[ownerEntity] = math.max(existing, acquisitionRadius);
                }
                else
                {
                    if (ownerRanges.Count() == ownerRanges.Capacity)
                        ownerRanges.Capacity = math.max(1, ownerRanges.Capacity * 2);
                    ownerRanges.Add(ownerEntity, acquisitionRadius);
                }
            }

            foreach (var (rangeRef, entity) in SystemAPI.Query<RefRW<AiActorEngagementRange>>().WithEntityAccess())
            {
                // Actors with no entry fall back to 0.
                rangeRef.ValueRW.Value = ownerRanges.TryGetValue(entity, out float val) ? val : 0f;
            }
        }
    }
}
