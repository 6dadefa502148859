/*
 * Bakes a defense drone entity from two assets: a ShipDefinition that supplies only movement
 * values, and an AiActorBehaviorDefinition that supplies the AI actor tuning. Both assets must be
 * present and pass TryValidate. The movement asset is checked first, and the first failure is
 * logged and leaves the entity without any drone components. On success, movement values are
 * clamped as they are copied into view size, movement and rotation components. Behavior values go
 * into AiActorConfig, and the runtime AI components are added with default values and a Patrol
 * starting state. The RequireComponent attributes make Unity keep a weapon owner and an automatic
 * weapon host on the same object.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Converts a defense drone. The ship definition supplies the movement parameters, while a
    /// separate AI actor behavior profile supplies patrol, chase, engage and return settings.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(WeaponOwnerAuthoring))]
    [RequireComponent(typeof(AutomaticWeaponHostAuthoring))]
    public sealed class DefenseDroneAuthoring : MonoBehaviour
    {
        /// <summary>
        /// Of this asset, only OrthographicViewSize, Acceleration, MaxSpeed,
        /// VelocityResponsiveness, Braking and TurnSpeedDegrees are read.
        /// </summary>
        [SerializeField]
        [Tooltip("Definition корпуса, из которой берутся только параметры движения дрона.")]
        private ShipDefinition movementDefinition;

        [SerializeField]
        [Tooltip("Отдельный профиль patrol/chase/engage/return и диапазонов характера дрона.")]
        private AiActorBehaviorDefinition behavior;

        public ShipDefinition MovementDefinition => movementDefinition;
        public AiActorBehaviorDefinition Behavior => behavior;

        private sealed class DefenseDroneBaker : Baker<DefenseDroneAuthoring>
        {
            public override void Bake(DefenseDroneAuthoring authoring)
            {
                // Default text used only when the definition is null. TryValidate replaces it
                // otherwise.
                var movementError = "definition is missing";
                // Dependencies are registered before the checks, so correcting an invalid asset
                // triggers a rebake. A failed check logs and skips the drone's components entirely.
                DependsOn(authoring.movementDefinition);
                DependsOn(authoring.behavior);
                // With the short-circuit OR, TryValidate is never called on a null definition.
                if (authoring.movementDefinition == null
                    || !authoring.movementDefinition.TryValidate(out movementError))
                {
                    Debug.LogError(
                        $"DefenseDroneAuthoring requires a valid movement definition: {movementError}",
                        authoring);
                    return;
                }

                // The behavior is checked only after the movement definition passes, so when both
                // assets are broken, only the movement error is logged in a given bake.
                var behaviorError = "behavior is missing";
                if (authoring.behavior == null
                    || !authoring.behavior.TryValidate(out behaviorError))
                {
                    Debug.LogError(
                        $"DefenseDroneAuthoring requires a valid actor behavior: {behaviorError}",
                        authoring);
                    return;
                }

                var entity = GetEntity(TransformUsageFlags.Dynamic);
                var movement = authoring.movementDefinition;
                var actorBehavior = authoring.behavior;
                AddComponent<DefenseDroneTag>(entity);
                // The view size is floored at 0.01 rather than 0, so it stays positive. An
                // authored 0 bakes as 0.01.
                AddComponent(entity, new ShipViewSize
                {
                    Value = math.max(0.01f, movement.OrthographicViewSize)
                });
                // The team starts at its default value, and nothing in this baker assigns one.
                AddComponent<TeamId>(entity);
                AddComponent(entity, new InteractionCategoryId { Value = InteractionCategory.Drone });
                // Input and linear velocity are baked as zero, so the drone starts at rest.
                AddComponent(entity, new ShipMovementInput { Value = float2.zero });
                AddComponent(entity, new PhysicsVelocity { Linear = float3.zero });
                // Each movement value is floored at 0, so a MaxSpeed of -5 bakes as 0.
                AddComponent(entity, new ShipMovementConfig
                {
                    Acceleration = math.max(0f, movement.Acceleration),
                    MaxSpeed = math.max(0f, movement.MaxSpeed),
                    VelocityResponsiveness = math.max(0f, movement.VelocityResponsiveness),
                    Braking = math.max(0f, movement.Braking)
                });
                // The thrust state is added with default values.
                AddComponent<ShipThrustState>(entity);
                // The turn speed is authored in degrees, clamped to be non-negative, then
                // converted: 180 degrees becomes about 3.1416 radians per second.
                AddComponent(entity, new RotationSpeed
                {
                    RadiansPerSecond = math.radians(math.max(0f, movement.TurnSpeedDegrees))
                });
                // Behavior values are copied without clamping, because TryValidate has already
                // accepted them.
                AddComponent(entity, new AiActorConfig
                {
                    AcquisitionRadius = actorBehavior.AcquisitionRadius,
                    PatrolRadius = actorBehavior.PatrolRadius,
                    PatrolRadialCorrection = actorBehavior.PatrolRadialCorrection,
                    ChaseLeashRadius = actorBehavior.ChaseLeashRadius,
                    ReturnArrivalRadius = actorBehavior.ReturnArrivalRadius,
                    InnerRangeFactor = actorBehavior.InnerRangeFactor,
                    OuterRangeFactor = actorBehavior.OuterRangeFactor,
                    EngageExitRangeFactor = actorBehavior.EngageExitRangeFactor,
                    ReactionDelaySecondsRange = actorBehavior.ReactionDelaySecondsRange,
                    PreferredDistanceOffsetRange = actorBehavior.PreferredDistanceOffsetRange,
                    OrbitalBiasRange = actorBehavior.OrbitalBiasRange,
                    TargetCommitmentSecondsRange = actorBehavior.TargetCommitmentSecondsRange
                });
                // Anchor, character, intent and range start at defaults and are filled in at
                // runtime. The state machine starts out patrolling.
                AddComponent<AiActorAnchor>(entity);
                AddComponent<AiActorCharacter>(entity);
                AddComponent(entity, new AiActorRuntimeState { State = AiActorStateKind.Patrol });
                AddComponent<AiActorIntent>(entity);
                AddComponent<AiActorEngagementRange>(entity);
                // PreferredTarget is also added with its default values.
                AddComponent<PreferredTarget>(entity);
            }
        }
    }
}
