/*
 * Runs on the server each simulation frame, after the hangar system, and steers every carrier's
 * drones from the carrier's command. For each carrier it first counts the live drones and averages
 * their positions into the fleet state. In returning mode it brings drones to their dock points
 * and removes them once docked. Otherwise, unless docked, it sends launching drones straight out
 * and the rest to formation slots around a cursor or focus point, with obstacle avoidance and a
 * shared preferred target. Drone removals are collected in one command buffer and played back
 * after all carriers are processed.
 */
using Unity.Entities;
using Unity.Collections;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Transforms;

namespace EVTATOR
{
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(CarrierHangarSystem))]
    public partial struct CarrierDroneSteeringSystem : ISystem
    {
        public void OnUpdate(ref SystemState state)
        {
            // Obstacle queries need the physics collision world, so without it nothing is steered
            // or docked this frame.
            if (!SystemAPI.TryGetSingleton<PhysicsWorldSingleton>(out PhysicsWorldSingleton world))
                return;

            EntityManager manager = state.EntityManager;
            using NativeList<AiSteeringObstacle> obstacles = new NativeList<AiSteeringObstacle>(Allocator.Temp);
            using NativeList<int> candidates = new NativeList<int>(Allocator.Temp);
            // The buffer is created only on the first docking, so frames without dockings allocate
            // nothing. Destruction is deferred because structural changes are not allowed while
            // the query foreach iterates.
            EntityCommandBuffer deaths = default;
            bool hasDeaths = false;
            double now = state.WorldUnmanaged.Time.ElapsedTime;

            foreach ((RefRO<CarrierConfig> config, RefRW<CarrierCommand> command, RefRO<LocalTransform> carrierTransform, RefRW<CarrierFleetState> fleet, DynamicBuffer<CarrierHangarSlot> hangar, Entity carrier)
                in SystemAPI.Query<RefRO<CarrierConfig>, RefRW<CarrierCommand>, RefRO<LocalTransform>, RefRW<CarrierFleetState>, DynamicBuffer<CarrierHangarSlot>>()
                    .WithAll<CarrierTag>()
                    .WithEntityAccess())
            {
                // A drone counts as active when its slot entity exists, has Health above zero and
                // has a LocalTransform.
                int activeCount = 0;
                float2 centerSum = float2.zero;

                for (int i = 0; i < hangar.Length; i++)
                {
                    Entity drone = hangar[i].Drone;
                    if (drone == Entity.Null || !manager.Exists(drone) || !manager.HasComponent<Health>(drone) ||
                        manager.GetComponentData<Health>(drone).Current <= 0f || !manager.HasComponent<LocalTransform>(drone))
                        continue;

                    activeCount++;
                    LocalTransform transform = manager.GetComponentData<LocalTransform>(drone);
                    centerSum += transform.Position.xy;
                }

                // With no active drones, the carrier's own position stands in as the center.
                // Example: drones at (0,0) and (4,2) give (2,1).
                float2 activeCenter = activeCount > 0 ? centerSum / activeCount : carrierTransform.ValueRO.Position.xy;
                // The fleet state is written only when the count changes or the center moves more
                // than 0.01 units (0.0001 is that distance squared).
                if (fleet.ValueRO.ActiveDroneCount != activeCount || math.distancesq(fleet.ValueRO.Center, activeCenter) > 0.0001f)
                {
                    fleet.ValueRW.ActiveDroneCount = activeCount;
                    fleet.ValueRW.Center = activeCenter;
                }

                // Returning mode handles every slot and then skips the formation logic for this
                // carrier.
                if (command.ValueRO.Mode == CarrierCommand.DroneMode.Returning)
                {
                    bool allDocked = true;
                    DynamicBuffer<CarrierHangarSlot> hangarRw = manager.GetBuffer<CarrierHangarSlot>(carrier);
                    for (int i = 0; i < hangar.Length; i++)
                    {
                        CarrierHangarSlot slot = hangar[i];
                        Entity drone = slot.Drone;
                        // Empty slots, and slots whose drone no longer exists, count as docked.
                        if (drone == Entity.Null || !manager.Exists(drone))
                        {
                            slot.Docked = true;
                            hangarRw[i] = slot;
                            continue;
                        }

                        // A slot that still held a drone clears allDocked even if the drone docks
                        // below, so the switch to Docked comes on a later frame once every slot is
                        // empty.
                        allDocked = false;
                        float2 carrierPosition = carrierTransform.ValueRO.Position.xy;
                        // The dock point is the slot's launch offset, rotated by the carrier's
                        // rotation and added to the carrier's position.
                        float2 dockPosition = carrierPosition + math.rotate(carrierTransform.ValueRO.Rotation, new float3(slot.LaunchOffset, 0f)).xy;
                        LocalTransform droneTransform = manager.GetComponentData<LocalTransform>(drone);
                        float2 dronePosition = droneTransform.Position.xy;
                        // A missing CollisionRadius defaults to 0.5, and negative values clamp to
                        // zero.
                        float collision = manager.HasComponent<CollisionRadius>(drone)
                            ? math.max(0f, manager.GetComponentData<CollisionRadius>(drone).Value) : 0.5f;
                        // The dock radius is half the collision radius but never below 0.5.
                        // Example: a radius of 3 gives 1.5, and a radius of 0.5 gives 0.5.
                        float dockRadius = math.max(0.5f, collision * 0.5f);
                        if (math.distancesq(dronePosition, dockPosition) <= dockRadius * dockRadius)
                        {
                            Health droneHealth = manager.GetComponentData<Health>(drone);
                            // Health is stored as a 0..1 fraction, and a non-positive maximum
                            // records full health.
                            slot.DockedHealthFraction = droneHealth.Maximum > 0f
                                ? math.saturate(droneHealth.Current / droneHealth.Maximum) : 1f;
                            slot.Docked = true;
                            // Clearing the entity empties the slot, so only DockedHealthFraction
                            // carries the drone's state forward.
                            slot.Drone = Entity.Null;
                            hangarRw[i] = slot;
                            if (!hasDeaths)
                            {
                                deaths = new EntityCommandBuffer(Allocator.Temp);
                                hasDeaths = true;
                            }

                            deaths.DestroyEntity(drone);
                            continue;
                        }

                        ShipMovementConfig droneConfig = manager.GetComponentData<ShipMovementConfig>(drone);
                        // The arrival tolerance of 0.1 is below the smallest possible dock radius
                        // of 0.5.
                        float2 returnInput = CarrierCommandMath.ArrivalInput(
                            dronePosition,
                            dockPosition,
                            droneConfig.MaxSpeed,
                            droneConfig.Braking,
                            0.1f);
                        manager.SetComponentData(drone, new ShipMovementInput { Value = returnInput });
                        manager.SetComponentData(drone, new PreferredTarget { Value = Entity.Null });
                    }

                    if (allDocked)
                        command.ValueRW.Mode = CarrierCommand.DroneMode.Docked;
                    continue;
                }

                // Carriers that are docked or have no live drones issue no orders.
                if (activeCount == 0 || command.ValueRO.Mode == CarrierCommand.DroneMode.Docked)
                    continue;

                Entity priority = command.ValueRO.PriorityTarget;
                // The priority target is used only if it exists, has a position and has health
                // above zero; otherwise the destination stays at the cursor.
                bool hasTarget = priority != Entity.Null && manager.Exists(priority) &&
                                 manager.HasComponent<LocalTransform>(priority) &&
                                 manager.HasComponent<Health>(priority) &&
                                 manager.GetComponentData<Health>(priority).Current > 0f;
                float2 destination = command.ValueRO.Cursor;
                if (hasTarget)
                {
                    LocalTransform target = manager.GetComponentData<LocalTransform>(priority);
                    float2 targetPosition = target.Position.xy;
                    float targetCollision = manager.HasComponent<CollisionRadius>(priority)
                        ? math.max(0f, manager.GetComponentData<CollisionRadius>(priority).Value) : 0f;
                    float targetSpeed = manager.HasComponent<PhysicsVelocity>(priority)
                        ? math.length(manager.GetComponentData<PhysicsVelocity>(priority).Linear.xy) : 0f;
                    // centerSum / activeCount equals the active center above, since activeCount is
                    // nonzero here. The target's radius and speed default to 0 when those
                    // components are missing.
                    destination = CarrierCommandMath.FocusDestination(
                        targetPosition,
                        centerSum / activeCount,
                        command.ValueRO.Cursor,
                        targetCollision,
                        config.ValueRO.FormationSpacing,
                        config.ValueRO.AvoidanceRadius,
                        targetSpeed,
                        config.ValueRO.StationaryTargetCursorShift,
                        config.ValueRO.MovingTargetCursorShift,
                        config.ValueRO.TargetCursorFullMovingSpeed);
                }

                // activeIndex advances only for drones past their launch window, so formation
                // slots go to those drones in hangar order, while the count passed stays
                // activeCount.
                int activeIndex = 0;
                for (int i = 0; i < hangar.Length; i++)
                {
                    Entity drone = hangar[i].Drone;
                    // This filter is stricter than the counting loop, because steered drones also
                    // need ShipMovementInput and PreferredTarget.
                    if (drone == Entity.Null || !manager.Exists(drone) || !manager.HasComponent<Health>(drone) ||
                        manager.GetComponentData<Health>(drone).Current <= 0f || !manager.HasComponent<ShipMovementInput>(drone) ||
                        !manager.HasComponent<PreferredTarget>(drone))
                        continue;

                    // During the launch window the drone flies along the slot's launch direction,
                    // rotated into the carrier's frame and normalized, with no target.
                    if (now < hangar[i].LaunchUntil)
                    {
                        float2 launch = math.rotate(carrierTransform.ValueRO.Rotation, new float3(hangar[i].LaunchDirection, 0f)).xy;
                        manager.SetComponentData(drone, new ShipMovementInput { Value = math.normalizesafe(launch) });
                        manager.SetComponentData(drone, new PreferredTarget { Value = Entity.Null });
                        continue;
                    }

                    float2 offset = CarrierCommandMath.FormationOffset(activeIndex++, activeCount, config.ValueRO.FormationSpacing);
                    LocalTransform droneTransform = manager.GetComponentData<LocalTransform>(drone);
                    float2 position = droneTransform.Position.xy;
                    ShipMovementConfig droneConfig = manager.GetComponentData<ShipMovementConfig>(drone);
                    float collision = manager.HasComponent<CollisionRadius>(drone)
                        ? math.max(0f, manager.GetComponentData<CollisionRadius>(drone).Value) : 0.5f;
                    // The standoff keeps the drone's radius plus one unit inside the command
                    // radius. Example: a command radius of 20 and a collision radius of 0.5 give
                    // 18.5, and the value floors at zero.
                    float maximumStandoff = math.max(0f, config.ValueRO.CommandRadius - collision - 1f);
                    float2 clamped = CarrierCommandMath.ClampCursor(carrierTransform.ValueRO.Position.xy, destination + offset, maximumStandoff);
                    // The arrival tolerance is half the drone's collision radius.
                    float2 arrival = CarrierCommandMath.ArrivalInput(position, clamped, droneConfig.MaxSpeed, droneConfig.Braking, collision * 0.5f);
                    // Avoidance runs only when the arrival input is nonzero, so a drone that has
                    // arrived keeps a zero input.
                    if (math.lengthsq(arrival) > 0f)
                    {
                        CarrierObstacleQuery query = new CarrierObstacleQuery
                        {
                            Manager = manager,
                            World = world.CollisionWorld,
                            Self = drone,
                            Team = manager.GetComponentData<TeamId>(drone).Value,
                            IgnoredTarget = priority,
                            CandidateIndices = candidates,
                            Obstacles = obstacles,
                        };
                        // Clearance is at least 0.5. Obstacles are gathered within three times it,
                        // and twice it is passed to the direction selection.
                        float clearance = math.max(0.5f, config.ValueRO.AvoidanceRadius);
                        query.Collect(position, clearance * 3f);
                        // The drone's current input is passed alongside the desired one, and the
                        // side bias alternates with slot parity: 1 for even slots and -1 for odd.
                        arrival = AiShipSteeringMath.SelectContextDirection(
                            position,
                            arrival,
                            manager.GetComponentData<ShipMovementInput>(drone).Value,
                            collision,
                            0.25f,
                            clearance * 2f,
                            2f,
                            i % 2 == 0 ? 1f : -1f,
                            manager.GetComponentData<TeamId>(drone).Value,
                            priority,
                            obstacles.AsArray());
                    }
                    // The input is rewritten only when it changes by more than 0.01 units,
                    // avoiding needless component writes.
                    if (math.distancesq(manager.GetComponentData<ShipMovementInput>(drone).Value, arrival) > 0.0001f)
                        manager.SetComponentData(drone, new ShipMovementInput { Value = arrival });

                    // With a live priority target every steered drone prefers it with the override
                    // flag set to 1; otherwise both are cleared.
                    PreferredTarget desired = new PreferredTarget
                    {
                        Value = hasTarget ? priority : Entity.Null,
                        OverrideCategoryPriority = (byte)(hasTarget ? 1 : 0),
                    };
                    PreferredTarget current = manager.GetComponentData<PreferredTarget>(drone);
                    if (current.Value != desired.Value || current.OverrideCategoryPriority != desired.OverrideCategoryPriority)
                        manager.SetComponentData(drone, desired);
                }
            }

            // Docked drones are destroyed only after iteration over all carriers ends, and then
            // the buffer is released.
            if (hasDeaths)
            {
                deaths.Playback(manager);
                deaths.Dispose();
            }
        }
    }
}
