/*
 * Turns each carrier's player input into drone commands on the server. Per carrier it toggles dock
 * mode, clamps a drone cursor to the command radius, and picks a priority target with a physics
 * click query. It then mirrors that target into CarrierFleetState for rendering. It runs after
 * input has been copied from the command buffers, excludes carriers that have GameplaySuppressed,
 * and does nothing until a PhysicsWorldSingleton exists. The priority target is validated when
 * clicked and again on every update, so a target that dies, is suppressed or leaves reach is
 * dropped.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Physics;
using Unity.Transforms;

namespace EVTATOR
{
    [UpdateInGroup(typeof(PredictedSimulationSystemGroup))]
    [UpdateAfter(typeof(CopyCommandBufferToInputSystemGroup))]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    public partial struct CarrierCommandSystem : ISystem
    {
        /// <summary>
        /// Search radius in world units around the aim point for the click-target query.
        /// </summary>
        private const float ClickTargetRadius = 0.7f;

        public void OnUpdate(ref SystemState state)
        {
            // The click query needs the collision world, so the whole update is skipped until the
            // physics singleton exists.
            if (!SystemAPI.TryGetSingleton(out PhysicsWorldSingleton physicsWorld))
            {
                return;
            }

            var manager = state.EntityManager;
            foreach (var (input, transform, config, owner, teamId, command, fleet)
                     in SystemAPI.Query<RefRO<NetworkPlayerInput>, RefRO<LocalTransform>, RefRO<CarrierConfig>, RefRO<ActorOwner>,
                             RefRO<TeamId>, RefRW<CarrierCommand>, RefRW<CarrierFleetState>>()
                         .WithAll<CarrierTag>()
                         .WithNone<GameplaySuppressed>())
            {
                float2 carrier = transform.ValueRO.Position.xy;
                if (input.ValueRO.ToggleDroneDock.IsSet)
                {
                    // The toggle moves Active to Returning or Docked to Active; a press while
                    // Returning does nothing. Leaving Active also drops the priority target.
                    if (command.ValueRO.Mode == CarrierCommand.DroneMode.Active)
                    {
                        command.ValueRW.Mode = CarrierCommand.DroneMode.Returning;
                        command.ValueRW.PriorityTarget = Entity.Null;
                    }
                    else if (command.ValueRO.Mode == CarrierCommand.DroneMode.Docked)
                    {
                        command.ValueRW.Mode = CarrierCommand.DroneMode.Active;
                    }
                }

                float2 aim = input.ValueRO.AimWorldPosition;
                // A non-finite aim, or a carrier owned by an AI agent, falls back to the carrier's
                // own position for both the cursor and the click query.
                if (!math.all(math.isfinite(aim)) || manager.HasComponent<AiAgent>(owner.ValueRO.Value))
                {
                    aim = carrier;
                }

                // The 0.1 floor keeps the clamp radius positive even when the configured radius is
                // zero or negative.
                float commandRadius = math.max(0.1f, config.ValueRO.CommandRadius);
                // Holding position aims the cursor at the fleet's current center instead of the
                // aim point; either way the result is clamped around the carrier.
                command.ValueRW.Cursor = CarrierCommandMath.ClampCursor(carrier, input.ValueRO.HoldDronePosition ? fleet.ValueRO.Center : aim, commandRadius);
                if (input.ValueRO.ClearDroneTarget.IsSet)
                {
                    command.ValueRW.PriorityTarget = Entity.Null;
                }

                // Clicks select only while drones are Active. A null or invalid pick leaves the
                // existing target unchanged rather than clearing it.
                if (command.ValueRO.Mode == CarrierCommand.DroneMode.Active
                    && input.ValueRO.SelectDroneTarget.IsSet)
                {
                    var query = new CarrierClickTargetQuery
                    {
                        Manager = manager,
                        World = physicsWorld.CollisionWorld,
                        Owner = owner.ValueRO.Value,
                        Team = teamId.ValueRO.Value,
                    };
                    Entity selected = query.Find(aim, ClickTargetRadius);
                    if (IsValidPriorityTarget(manager, selected, carrier, config.ValueRO))
                    {
                        command.ValueRW.PriorityTarget = selected;
                    }
                }

                // Re-checked on every update, so a target that despawned, died, became suppressed
                // or moved out of reach is cleared.
                if (!IsValidPriorityTarget(manager, command.ValueRO.PriorityTarget, carrier, config.ValueRO))
                {
                    command.ValueRW.PriorityTarget = Entity.Null;
                }

                // Publish the render-side snapshot only on actual changes.
                Entity newTarget = command.ValueRO.PriorityTarget;
                bool hasTarget = newTarget != Entity.Null;
                float2 newTargetPosition = hasTarget
                    ? manager.GetComponentData<LocalTransform>(newTarget).Position.xy
                    : float2.zero;
                // The snapshot radius defaults to 0.5 when there is no target or no
                // CollisionRadius, and negative radii clamp to 0.
                float newTargetRadius = hasTarget && manager.HasComponent<CollisionRadius>(newTarget)
                    ? math.max(0f, manager.GetComponentData<CollisionRadius>(newTarget).Value)
                    : 0.5f;
                // A tolerance of 0.0001 on the squared distance (about 0.01 units) and on the
                // radius skips rewrites for tiny changes. With no target, only the flag and the
                // entity are compared.
                if (fleet.ValueRO.HasPriorityTarget != hasTarget
                    || fleet.ValueRO.PriorityTarget != newTarget
                    || (hasTarget
                        && (math.distancesq(fleet.ValueRO.PriorityTargetPosition, newTargetPosition) > 0.0001f
                            || math.abs(fleet.ValueRO.PriorityTargetRadius - newTargetRadius) > 0.0001f)))
                {
                    fleet.ValueRW.HasPriorityTarget = hasTarget;
                    fleet.ValueRW.PriorityTarget = newTarget;
                    fleet.ValueRW.PriorityTargetPosition = newTargetPosition;
                    fleet.ValueRW.PriorityTargetRadius = newTargetRadius;
                }
            }
        }

        /// <summary>
        /// A target is valid only if it exists, has Health above zero and a LocalTransform, is not
        /// actively suppressed, and passes IsTargetWithinReach. That check uses the raw
        /// CommandRadius, not the 0.1-floored value used for the cursor.
        /// </summary>
        private static bool IsValidPriorityTarget(EntityManager manager, Entity target, float2 carrier, CarrierConfig config)
        {
            if (target == Entity.Null
                || !manager.Exists(target)
                || !manager.HasComponent<Health>(target)
                || manager.GetComponentData<Health>(target).Current <= 0f
                || !manager.HasComponent<LocalTransform>(target))
            {
                return false;
            }

            // Having the component is not enough; only an enabled GameplaySuppressed rejects the
            // target.
            if (manager.HasComponent<GameplaySuppressed>(target)
                && manager.IsComponentEnabled<GameplaySuppressed>(target))
            {
                return false;
            }

            // A missing CollisionRadius counts as 0 here, unlike the 0.5 default written to the
            // snapshot.
            float targetRadius = manager.HasComponent<CollisionRadius>(target)
                ? manager.GetComponentData<CollisionRadius>(target).Value
                : 0f;
            return CarrierCommandMath.IsTargetWithinReach(
                carrier,
                manager.GetComponentData<LocalTransform>(target).Position.xy,
                targetRadius,
                config.CommandRadius,
                config.SensorRadius);
        }
    }
}
