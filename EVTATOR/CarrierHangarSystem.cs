/*
 * Runs on the server after DeathSystem and keeps each carrier's hangar slots in step with the
 * drones they launch. First it destroys every drone whose linked carrier no longer exists or has
 * lost CarrierTag. Then, for each carrier, it walks the hangar slots in order. Slots whose drone
 * died, or whose carrier died, are freed and given a replacement cooldown. In launch modes, a
 * freed slot spawns its prefab once both the slot cooldown and the carrier's shared launch spacing
 * have passed. The shared CarrierLaunchSchedule is what staggers launches across slots.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;
using Unity.Transforms;
using Unity.Mathematics;

namespace EVTATOR
{
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(DeathSystem))]
    public partial struct CarrierHangarSystem : ISystem
    {
        public void OnUpdate(ref SystemState state)
        {
            EntityManager manager = state.EntityManager;
            using NativeArray<Entity> drones = SystemAPI.QueryBuilder()
                .WithAll<CarrierDroneTag, CarrierDroneLink>().Build()
                .ToEntityArray(Allocator.Temp);
            // The drone pass runs before the carrier pass. The array is a snapshot, so destroying
            // entities while looping does not disturb it.
            for (int d = 0; d < drones.Length; d++)
            {
                Entity entity = drones[d];
                Entity linkedCarrier = manager.GetComponentData<CarrierDroneLink>(entity).Carrier;
                // A drone survives only while its link points to an existing entity that still
                // carries CarrierTag.
                if (linkedCarrier == Entity.Null || !manager.Exists(linkedCarrier) || !manager.HasComponent<CarrierTag>(linkedCarrier))
                    manager.DestroyEntity(entity);
            }

            using NativeArray<Entity> carriers = SystemAPI.QueryBuilder()
                .WithAll<CarrierTag, CarrierCommand, CarrierHangarSlot, CarrierConfig, CarrierLaunchSchedule,
                    LocalTransform, ActorOwner>()
                .WithAll<TeamId, Health>().Build()
                .ToEntityArray(Allocator.Temp);
            double now = SystemAPI.Time.ElapsedTime;
            // If the PlayerUpgradeConfig singleton is absent, drones spawn with their prefab stats
            // and no upgrades.
            bool upgradesReady = SystemAPI.TryGetSingletonEntity<PlayerUpgradeConfig>(out Entity upgradeConfig);
            for (int c = 0; c < carriers.Length; c++)
            {
                Entity carrier = carriers[c];
                // A carrier counts as dead at zero health, or when ShipTerminalState is present
                // and enabled, even with health above zero.
                bool carrierAlive = manager.GetComponentData<Health>(carrier).Current > 0f
                    && (!manager.HasComponent<ShipTerminalState>(carrier)
                        || !manager.IsComponentEnabled<ShipTerminalState>(carrier));
                LocalTransform transform = manager.GetComponentData<LocalTransform>(carrier);
                ActorOwner owner = manager.GetComponentData<ActorOwner>(carrier);
                TeamId team = manager.GetComponentData<TeamId>(carrier);
                CarrierCommand.DroneMode mode = manager.GetComponentData<CarrierCommand>(carrier).Mode;
                CarrierConfig config = manager.GetComponentData<CarrierConfig>(carrier);
                CarrierLaunchSchedule schedule = manager.GetComponentData<CarrierLaunchSchedule>(carrier);
                DynamicBuffer<CarrierHangarSlot> slots = manager.GetBuffer<CarrierHangarSlot>(carrier);
                // The slot count is read once. The loop only rewrites existing slots and never
                // adds or removes any.
                int count = slots.Length;
                for (int s = 0; s < count; s++)
                {
                    // Instantiate, AddComponentData and DestroyEntity are structural changes that
                    // invalidate buffer handles, so the buffer is fetched again before every read
                    // and write.
                    slots = manager.GetBuffer<CarrierHangarSlot>(carrier);
                    CarrierHangarSlot slot = slots[s];
                    if (slot.Drone != Entity.Null)
                    {
                        bool droneAlive = manager.Exists(slot.Drone) && manager.HasComponent<Health>(slot.Drone)
                            && manager.GetComponentData<Health>(slot.Drone).Current > 0f;
                        // A live drone under a live carrier keeps its slot untouched. A dead drone
                        // under a live carrier is only unlinked here and is not destroyed.
                        if (carrierAlive && droneAlive)
                            continue;
                        if (manager.Exists(slot.Drone) && !carrierAlive)
                            manager.DestroyEntity(slot.Drone);
                        slot.Drone = Entity.Null;
                        // The replacement delay counts from the moment the slot is freed: now 12.0
                        // with cooldown 5 gives ReadyAt 17.0.
                        slot.ReadyAt = now + slot.ReplacementCooldown;
                        // Resetting the fraction to 1 means a replacement launched from the dock
                        // starts at full health.
                        slot.DockedHealthFraction = 1f;
                    }
                    // In Docked mode, empty slots are flagged so the next launch from them applies
                    // DockedHealthFraction.
                    if (mode == CarrierCommand.DroneMode.Docked && slot.Drone == Entity.Null)
                        slot.Docked = true;
                    // Returning and Docked modes never launch; any slot changes made above are
                    // still written back.
                    if (mode == CarrierCommand.DroneMode.Returning || mode == CarrierCommand.DroneMode.Docked)
                    {
                        slots = manager.GetBuffer<CarrierHangarSlot>(carrier);
                        slots[s] = slot;
                        continue;
                    }
                    // The docked flag is read, then cleared for every slot that reaches this
                    // point, whether or not a launch follows.
                    bool startWithClose = slot.Docked;
                    slot.Docked = false;
                    if (!carrierAlive || owner.Value == Entity.Null || slot.DronePrefab == Entity.Null
                        || now < slot.ReadyAt || now < schedule.NextLaunchAt)
                    {
                        slots = manager.GetBuffer<CarrierHangarSlot>(carrier);
                        slots[s] = slot;
                        continue;
                    }

                    Entity drone = manager.Instantiate(slot.DronePrefab);
                    // LaunchOffset is a local xy offset turned by the carrier's rotation. A
                    // carrier at (10,0) turned 90° about z with offset (2,0) launches at (10,2).
                    float3 world = transform.Position
                        + math.rotate(transform.Rotation, new float3(slot.LaunchOffset, 0f));
                    LocalTransform droneTransform = manager.GetComponentData<LocalTransform>(drone);
                    // Only xy comes from the carrier; the drone keeps its prefab's z.
                    droneTransform.Position = new float3(world.xy, droneTransform.Position.z);
                    droneTransform.Rotation = transform.Rotation;
                    manager.SetComponentData(drone, droneTransform);
                    manager.SetComponentData(drone, new ActorOwner { Value = owner.Value });
                    manager.SetComponentData(drone, team);
                    // The first loop of later updates checks this link to decide whether the drone
                    // survives.
                    manager.SetComponentData(drone, new CarrierDroneLink { Carrier = carrier, SlotIndex = s });
                    // The ghost owner is set to -1 whether or not the prefab already has the
                    // component.
                    if (manager.HasComponent<GhostOwner>(drone))
                        manager.SetComponentData(drone, new GhostOwner { NetworkId = -1 });
                    else
                        manager.AddComponentData(drone, new GhostOwner { NetworkId = -1 });
                    if (owner.Value != Entity.Null && manager.Exists(owner.Value)
                        && manager.HasBuffer<PlayerUpgradeRank>(owner.Value)
                        && upgradesReady)
                        PlayerUpgradeApplication.ApplyToShip(
                            manager,
                            drone,
                            manager.GetBuffer<PlayerUpgradeRank>(owner.Value),
                            manager.GetBuffer<PlayerUpgradeConfig>(upgradeConfig));
                    // A drone launched from the dock gets Maximum times the fraction clamped to
                    // 0..1. Maximum 80 with fraction 0.25 gives 20; a fraction of 1.5 gives 80.
                    if (startWithClose && manager.HasComponent<Health>(drone))
                    {
                        Health droneHealth = manager.GetComponentData<Health>(drone);
                        droneHealth.Current = droneHealth.Maximum
                            * math.saturate(slot.DockedHealthFraction);
                        manager.SetComponentData(drone, droneHealth);
                    }
                    slot.LaunchUntil = now + slot.LaunchDuration;
                    slot.Drone = drone;
                    // With positive spacing, later slots in this same update fail the NextLaunchAt
                    // check, so at most one drone launches per carrier. With zero spacing, several
                    // can launch.
                    schedule.NextLaunchAt = now + config.LaunchSpacingSeconds;
                    // The schedule is a local copy, so it is written back right away.
                    manager.SetComponentData(carrier, schedule);
                    slots = manager.GetBuffer<CarrierHangarSlot>(carrier);
                    slots[s] = slot;
                }
            }
        }
    }
}
