/*
 * Runs in the physics group before physics initialization on server and client. It flattens each
 * body to the XY plane, switches kinematic suppression on or off and rebuilds its mass, then
 * records linear velocity for each entity carrying a pre-step velocity. Both jobs chain through
 * state.Dependency, so the capture sees the prepare job's edits, and a suppressed body's recorded
 * velocity is zero.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.Burst;
using Unity.Collections;
using Unity.NetCode;
using Unity.Physics;
using Unity.Physics.Systems;
using Unity.Transforms;

namespace EVTATOR
{
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation | WorldSystemFilterFlags.ClientSimulation)]
    [UpdateInGroup(typeof(PhysicsSystemGroup))]
    [UpdateBefore(typeof(PhysicsInitializeGroup))]
    [BurstCompile]
    public partial struct GameplayPhysicsPrepareSystem : ISystem
    {
        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            state.Dependency = new PrepareJob
            {
                Suppressed = SystemAPI.GetComponentLookup<GameplaySuppressed>(true),
                Terminal = SystemAPI.GetComponentLookup<ShipTerminalState>(true),
                Masses = SystemAPI.GetComponentLookup<CollisionMass>(true)
            }.ScheduleParallel(state.Dependency);

            state.Dependency = new CaptureContactVelocityJob().ScheduleParallel(state.Dependency);
        }

        [BurstCompile]
        internal partial struct PrepareJob : IJobEntity
        {
            [ReadOnly] public ComponentLookup<GameplaySuppressed> Suppressed;
            [ReadOnly] public ComponentLookup<ShipTerminalState> Terminal;
            [ReadOnly] public ComponentLookup<CollisionMass> Masses;

            void Execute(Entity entity,
                         ref LocalTransform transform,
                         ref PhysicsVelocity velocity,
                         ref PhysicsMass mass,
                         ref PhysicsMassOverride massOverride,
                         in PhysicsCollider collider)
            {
                // Clearing Z position, Z linear velocity and X/Y angular velocity leaves only XY
                // translation and spin about Z.
                transform.Position.z = 0f;
                velocity.Linear.z = 0f;
                velocity.Angular.xy = float2.zero;

                var terminal = Terminal.HasComponent(entity) && Terminal.IsComponentEnabled(entity);
                // An enabled terminal state overrides suppression. Suppressed bodies become
                // kinematic with zeroed velocity, and clearing the flags makes them dynamic again.
                var suppressed = Suppressed.HasComponent(entity) && Suppressed.IsComponentEnabled(entity) && !terminal;
                massOverride.IsKinematic = (byte)(suppressed ? 1 : 0);
                massOverride.SetVelocityToZero = (byte)(suppressed ? 1 : 0);
                if (suppressed)
                    velocity = PhysicsVelocity.Zero;

                if (Masses.TryGetComponent(entity, out var collisionMass))
                {
                    var scale = math.abs(transform.Scale);
                    // The mass is floored at 0.0001 and then divided by the cubed scale. For
                    // example, a Value of 8 with a Scale of 2 gives 8 / 8 = 1.
                    var mass2d = math.max(0.0001f, collisionMass.Value) / (scale * scale * scale);
                    // The last argument tells whether Z inverse inertia is currently zero, meaning
                    // the body cannot spin about Z.
                    mass = GameplayPhysicsMath.CreatePlanarMass(collider.MassProperties, mass2d, mass.InverseInertia.z == 0f);
                }
            }
        }

        [BurstCompile]
        internal partial struct CaptureContactVelocityJob : IJobEntity
        {
            void Execute(in PhysicsVelocity velocity, ref CollisionPreStepVelocity contactVelocity)
            {
                contactVelocity.Linear = velocity.Linear;
            }
        }
    }
}
