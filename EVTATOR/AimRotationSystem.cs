/*
 * Turns each entity that has an AimDirection and a RotationSpeed toward a desired facing every
 * tick, after AimDirectionFromTargetSystem has written the aim directions. It skips weapons that
 * ManualKineticPrediction reports as active, and it skips entities driven by player input unless
 * they also carry AiShipTag. AI actors and ships choose their facing through
 * ResolveDesiredDirection, while every other entity uses AimDirection as given. Weapons with an
 * owner and a relative rotation turn in the owner's local frame, and the result is turned back
 * into a world rotation. The rotation applied this tick then feeds ShipThrustState and
 * ReplicatedWeaponDirection.
 */
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Physics;
using Unity.Transforms;

namespace EVTATOR
{
    [BurstCompile]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation, WorldSystemFilterFlags.Default)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(AimDirectionFromTargetSystem))]
    public partial struct AimRotationSystem : ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // The system only updates while at least one entity has AimDirection.
            state.RequireForUpdate<AimDirection>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            // Jobs still writing NetworkPlayerInput must finish before the read-only lookup below
            // is read on the main thread.
            state.EntityManager.CompleteDependencyBeforeRO<NetworkPlayerInput>();
            var deltaTime = state.WorldUnmanaged.Time.DeltaTime;
            var ownerInputFilter = SystemAPI.GetComponentLookup<NetworkPlayerInput>(true);
            var aiShipFilter = SystemAPI.GetComponentLookup<AiShipTag>(true);
            var replicatedWeaponDirections = SystemAPI.GetComponentLookup<ReplicatedWeaponDirection>(false);
            var shipThrustStates = SystemAPI.GetComponentLookup<ShipThrustState>(false);
            var localTransforms = SystemAPI.GetComponentLookup<LocalTransform>(true);
            var weaponOwners = SystemAPI.GetComponentLookup<WeaponOwner>(true);
            var relativeRotations = SystemAPI.GetComponentLookup<WeaponRelativeRotation>(false);
            var actorIntents = SystemAPI.GetComponentLookup<AiActorIntent>(true);
            var shipIntents = SystemAPI.GetComponentLookup<AiShipIntent>(true);
            var shipFacingIntents = SystemAPI.GetComponentLookup<AiShipFacingIntent>(true);
            var physicsVelocities = SystemAPI.GetComponentLookup<PhysicsVelocity>(true);
            foreach (var (localTransform, aimDirection, rotationSpeed, entity)
                in SystemAPI.Query<RefRW<LocalTransform>, RefRO<AimDirection>, RefRO<RotationSpeed>>().WithEntityAccess())
            {
                // The manual prediction path owns these weapons' rotation, so this system leaves
                // it untouched.
                if (ManualKineticPrediction.IsActiveWeapon(state.EntityManager, entity))
                {
                    continue;
                }

                // Entities controlled by player input are skipped, but an entity with both input
                // and AiShipTag is still rotated here.
                if (ownerInputFilter.HasComponent(entity) && !aiShipFilter.HasComponent(entity))
                {
                    continue;
                }

                var currentRotation = localTransform.ValueRO.Rotation;
                var desiredDirection = ResolveDesiredDirection(
                    entity,
                    localTransform.ValueRO.Position.xy,
                    currentRotation,
                    aimDirection.ValueRO.Value,
                    actorIntents,
                    shipIntents,
                    shipFacingIntents,
                    physicsVelocities);
                var worldRotation = currentRotation;
                if (relativeRotations.TryGetComponent(entity, out var relativeRotation)
                    && weaponOwners.TryGetComponent(entity, out var weaponOwner)
                    && localTransforms.TryGetComponent(weaponOwner.Value, out var ownerTransform))
                {
                    // The inverse owner rotation maps the world direction into the owner's frame.
                    // For example, with the owner turned 90° about z, a world direction of (0,1)
                    // becomes a local direction of (1,0). The turret then keeps tracking its
                    // target while the hull turns.
                    var desiredLocalDirection = math.mul(math.inverse(ownerTransform.Rotation), new float3(desiredDirection, 0f)).xy;
                    relativeRotation.Value = AimRotationMath.RotateToward(
                        relativeRotation.Value,
                        desiredLocalDirection,
                        rotationSpeed.ValueRO.RadiansPerSecond,
                        deltaTime);
                    // The owner rotation is applied first and the relative rotation second, which
                    // gives the weapon's world rotation.
                    worldRotation = math.mul(ownerTransform.Rotation, relativeRotation.Value);
                    // TryGetComponent returned a copy of the struct, so the new relative rotation
                    // only takes effect once it is written back here.
                    relativeRotations[entity] = relativeRotation;
                }
                else
                {
                    worldRotation = AimRotationMath.RotateToward(
                        currentRotation,
                        desiredDirection,
                        rotationSpeed.ValueRO.RadiansPerSecond,
                        deltaTime);
                }

                localTransform.ValueRW.Rotation = worldRotation;
                if (shipThrustStates.TryGetComponent(entity, out var thrustState))
                {
                    // This uses the rotation from before this tick and the one just written, so
                    // the ratio reflects the turn actually applied, including turns inherited from
                    // the owner.
                    thrustState.Angular = AimRotationMath.CalculateAppliedAngularRateRatio(
                        currentRotation,
                        localTransform.ValueRW.Rotation,
                        rotationSpeed.ValueRO.RadiansPerSecond,
                        deltaTime);
                    shipThrustStates[entity] = thrustState;
                }

                if (replicatedWeaponDirections.HasComponent(entity))
                {
                    // Local +Y is treated as forward, and a degenerate result falls back to (0,1).
                    var rotatedUp = math.mul(localTransform.ValueRW.Rotation, new float3(0f, 1f, 0f)).xy;
                    replicatedWeaponDirections[entity] = new ReplicatedWeaponDirection
                    {
                        Value = math.normalizesafe(rotatedUp, new float2(0f, 1f))
                    };
                }
            }
        }

        /// <summary>
        /// For AI entities the facing is chosen in order: an active facing intent's aim point, then
        /// the direction of travel, then the current forward. Non-AI entities get the aim direction
        /// back unchanged and unnormalized.
        /// </summary>
        private static float2 ResolveDesiredDirection(
            Entity entity,
            float2 position,
            quaternion currentRotation,
            float2 aimDirection,
            ComponentLookup<AiActorIntent> actorIntents,
            ComponentLookup<AiShipIntent> shipIntents,
            ComponentLookup<AiShipFacingIntent> shipFacingIntents,
            ComponentLookup<PhysicsVelocity> velocities)
        {
            if (!actorIntents.HasComponent(entity) && !shipIntents.HasComponent(entity))
            {
                return aimDirection;
            }

            if (shipFacingIntents.TryGetComponent(entity, out var shipFacingIntent)
                && shipFacingIntent.IsActive != 0)
            {
                var toAimPoint = shipFacingIntent.AimPoint - position;
                // The threshold is float epsilon, which keeps a near-zero vector away from
                // normalize. An aim point at the entity's own position therefore falls through to
                // the velocity check.
                if (math.lengthsq(toAimPoint) > 1.192092896e-07F)
                {
                    return math.normalize(toAimPoint);
                }
            }

            // A moving AI entity faces where it is travelling.
            if (velocities.TryGetComponent(entity, out var velocity)
                && math.lengthsq(velocity.Linear.xy) > 1.192092896e-07F)
            {
                return math.normalize(velocity.Linear.xy);
            }

            // With no intent and no motion, the current forward is returned, so RotateToward
            // produces no turn.
            return math.normalizesafe(math.mul(currentRotation, new float3(0f, 1f, 0f)).xy, new float2(0f, 1f));
        }
    }
}
