using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Transforms;
using Unity.NetCode;

namespace EVTATOR
{
    [BurstCompile]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(WeaponFireSystem))]
    [UpdateBefore(typeof(ProjectileMovementSystem))]
    public partial struct MissileFlightSystem : ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<PhysicsWorldSingleton>();
            state.RequireForUpdate<InteractionRulesConfig>();
            state.RequireForUpdate<EndSimulationEntityCommandBufferSystem.Singleton>();
            state.RequireForUpdate<MissileTag>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            var physicsWorld = SystemAPI.GetSingleton<PhysicsWorldSingleton>().PhysicsWorld;
            var rules = SystemAPI.GetSingleton<InteractionRulesConfig>();
            var ecbSingleton = SystemAPI.GetSingleton<EndSimulationEntityCommandBufferSystem.Singleton>();
            var ecb = ecbSingleton.CreateCommandBuffer(state.WorldUnmanaged);
            float deltaTime = SystemAPI.Time.DeltaTime;

            var localTransformLookup = SystemAPI.GetComponentLookup<LocalTransform>(true);
            var healthLookup = SystemAPI.GetComponentLookup<Health>(true);
            var teamLookup = SystemAPI.GetComponentLookup<TeamId>(true);
            var projectileSourceLookup = SystemAPI.GetComponentLookup<ProjectileSourceWeapon>(true);
            var categoryLookup = SystemAPI.GetComponentLookup<InteractionCategoryId>(true);
            var gameplaySuppressedLookup = SystemAPI.GetComponentLookup<GameplaySuppressed>(true);

            foreach (var (transformRW, previousPosRW, velocityRW, lifetimeRW, flightRW, config, entity)
                in SystemAPI.Query<
                    RefRW<LocalTransform>,
                    RefRW<ProjectilePreviousPosition>,
                    RefRW<ProjectileVelocity>,
                    RefRW<ProjectileLifetime>,
                    RefRW<MissileFlightState>,
                    RefRO<MissileFlightConfig>>()
                    .WithAll<MissileTag>()
                    .WithEntityAccess())
            {
                if (lifetimeRW.ValueRO.Value <= 0f)
                {
                    ecb.DestroyEntity(entity);
                    continue;
                }

                var flight = flightRW.ValueRO;
                if (math.all(flight.DirectionOrUp == float3.zero))
                {
                    flight.DirectionOrUp = math.forward(transformRW.ValueRO.Rotation);
                }

                var targetPoint = transformRW.ValueRO.Position;
                var flightMode = config.ValueRO.FlightMode;

                if (physicsWorld.GetRigidBodyIndex(flight.TargetEntity) >= 0 &&
                    localTransformLookup.TryGetComponent(flight.TargetEntity, out var targetTransform))
                {
                    targetPoint = targetTransform.Position;
                    flight.TargetPosition = targetPoint;
                }
                else if (flightMode != MissileFlightModes.HomingGuided &&
                         math.lengthsq(flight.TargetPosition) > 1e-4f &&
                         math.distancesq(flight.TargetPosition, transformRW.ValueRO.Position) > 0.01f)
                {
                    targetPoint = flight.TargetPosition;
                }

                float3 previousPosition = previousPosRW.ValueRO.Value;
                float3 currentVelocity = velocityRW.ValueRO.Value;
                float3 pointToObserve = transformRW.ValueRO.Position;

                if (flightMode == MissileFlightModes.HomingGuided)
                {
                    var toTarget = targetPoint - transformRW.ValueRO.Position;
                    float dist = math.length(toTarget);

                    if (dist > 1e-4f)
                    {
                        var toTargetDir = toTarget / dist;
                        var desiredVelocity = toTargetDir * config.ValueRO.Speed;
                        var steerAxis = math.cross(currentVelocity, desiredVelocity);
                        float turnMagnitude = math.min(math.radians(config.ValueRO.TurnRateDegreesPerSecond) * deltaTime, math.length(steerAxis));

                        if (turnMagnitude > 1e-4f)
                        {
                            var steerAxisNorm = math.normalize(steerAxis);
                            var velocityDir = math.normalize(currentVelocity);
                            var rotatedVelocity = math.mul(quaternion.AxisAngle(steerAxisNorm, turnMagnitude), velocityDir);
                            currentVelocity = rotatedVelocity * config.ValueRO.Speed;
                        }
                        else
                        {
                            currentVelocity = desiredVelocity;
                        }

                        flight.DirectionOrUp = math.length(currentVelocity) > 1e-4f ? math.normalize(currentVelocity) : flight.DirectionOrUp;
                    }

                    pointToObserve = targetPoint;
                }
                else if (flightMode == MissileFlightModes.GravityStabilized)
                {
                    float elapsedTime = config.ValueRO.FlightDuration - lifetimeRW.ValueRO.Value;
                    bool acquired = flight.Acquired != 0;

                    if (!acquired)
                    {
                        var toTarget = targetPoint - transformRW.ValueRO.Position;
                        var toTargetDir = math.lengthsq(toTarget) > 1e-4f ? math.normalize(toTarget) : currentVelocity;
                        var paramDir = toTargetDir;
                        var targetUp = math.mul(transformRW.ValueRO.Rotation, new float3(0f, 1f, 0f));

                        if (math.lengthsq(paramDir) <= 1e-4f)
                        {
                            paramDir = currentVelocity;
                        }

                        bool shouldFlipAround = config.ValueRO.FlipAroundTinyDistance != 0 &&
                            (math.distancesq(transformRW.ValueRO.Position, targetPoint) < config.ValueRO.FlipDeactivationDistance * config.ValueRO.FlipDeactivationDistance);

                        transformRW.ValueRW.Position = transformRW.ValueRO.Position;
                        transformRW.ValueRW.Rotation = math.mul(
                            transformRW.ValueRO.Rotation,
                            math.normalize(shouldFlipAround ? quaternion.LookRotation(math.mul(quaternion.AxisAngle(targetUp, math.PI * elapsedTime), paramDir), targetUp) : quaternion.LookRotation(paramDir, targetUp)));
                    }
                    else
                    {
                        var desiredVelocity = flight.ManualLockDirection;
                        var targetUp = math.mul(transformRW.ValueRO.Rotation, new float3(0f, 1f, 0f));

                        transformRW.ValueRW.Position = transformRW.ValueRO.Position;
                        transformRW.ValueRW.Rotation = math.mul(transformRW.ValueRO.Rotation, quaternion.LookRotation(desiredVelocity, targetUp));
                    }

                    pointToObserve = transformRW.ValueRO.Position;
                }
                else
                {
                    if (math.lengthsq(flight.DirectionOrUp) <= 1e-4f)
                    {
                        flight.DirectionOrUp = math.forward(transformRW.ValueRO.Rotation);
                    }
                }

                velocityRW.ValueRW.Value = currentVelocity;
                transformRW.ValueRW.Position = transformRW.ValueRO.Position + (currentVelocity * deltaTime);
                transformRW.ValueRW.Rotation = math.normalize(math.mul(
                    quaternion.LookRotation(
                        math.lengthsq(currentVelocity) > 1e-4f ? math.normalize(currentVelocity) : flight.DirectionOrUp,
                        math.mul(transformRW.ValueRO.Rotation, new float3(0f, 1f, 0f))),
                    math.inverse(transformRW.ValueRO.Rotation)));
                previousPosRW.ValueRW.Value = previousPosition;
                lifetimeRW.ValueRW.Value = lifetimeRW.ValueRO.Value - deltaTime;
                flightRW.ValueRW = flight;

                if (config.ValueRO.InteractWithTargetEntity == 0 || flight.TargetEntity == Entity.Null || flight.Acquired == 0)
                {
                    ecb.SetComponent(entity, flightRW.ValueRW);
                    continue;
                }

                if (!physicsWorld.CastRay(new RaycastInput
                    {
                        Start = previousPosition,
                        End = pointToObserve,
                        Filter = CollisionFilter.Default
                    }, out var hit))
                {
                    ecb.SetComponent(entity, flightRW.ValueRW);
                    continue;
                }

                if (hit.RigidBodyIndex < 0 || hit.Entity == flight.TargetEntity)
                {
                    ecb.SetComponent(entity, flightRW.ValueRW);
                    ecb.DestroyEntity(entity);
                    continue;
                }

                var nearestPointOnContact = hit.Position - pointToObserve;

                if (InteractionRuleUtility.TryGetOrderedEntities(hit.Entity, flight.TargetEntity, categoryLookup, rules, out var firstEntity, out var firstCategory, out var secondEntity, out var secondCategory, out var shouldSwap))
                {
                    ecb.SetComponent(entity, flightRW.ValueRW);
                    InteractionRuleUtility.CreateImpactEvent(
                        ecb,
                        true,
                        pointToObserve,
                        hit.SurfaceNormal,
                        nearestPointOnContact,
                        firstEntity,
                        secondEntity,
                        shouldSwap ? InteractionImpactRole.HitActiveTarget : InteractionImpactRole.TargetHitActive,
                        shouldSwap ? flight.TargetEntity : hit.Entity,
                        shouldSwap ? hit.Entity : flight.TargetEntity,
                        firstCategory,
                        secondCategory);

                    if (shouldSwap)
                    {
                        if (lifetimeRW.ValueRO.Value > 0f)
                        {
                            ecb.DestroyEntity(entity);
                        }
                    }
                }
            }
        }
    }
}
