/*
 * Bakes a ship GameObject into a moving entity whose stats come from its ShipDefinition asset. The
 * baker logs an error and stops in three cases: the definition is missing, it fails TryValidate,
 * or the hull cannot yield a sprite fracture source. Otherwise it takes view size, movement,
 * rotation and base upgrade stats from the definition, clamping each to zero or a small positive
 * floor. It also attaches fracture and debris data and seeds input, warp, suppression, terminal
 * and aim state.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Запекает корабль и визуальный корпус по definition-ссылке.
    /// </summary>
    [RequireComponent(typeof(WeaponOwnerAuthoring))]
    public sealed class ShipAuthoring : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("Definition корпуса с prefab-ссылкой и базовыми параметрами движения, здоровья "
            + "и столкновений.")]
        private ShipDefinition definition;

        [SerializeField]
        [Tooltip("AI-профиль автоматического огня установок корабля игрока.")]
        private AiBehaviorDefinition automaticWeaponBehavior;

        /// <summary>
        /// Copied into TeamMarkerRadiusOffset without clamping, so a negative value passes through
        /// as is.
        /// </summary>
        [SerializeField]
        [Tooltip("Добавка к радиусу корпуса для размещения командного маркера, в мировых единицах.")]
        private float teamMarkerRadiusOffset;

        public ShipDefinition Definition => definition;
        public AiBehaviorDefinition AutomaticWeaponBehavior => automaticWeaponBehavior;

        private sealed class ShipBaker : Baker<ShipAuthoring>
        {
            public override void Bake(ShipAuthoring authoring)
            {
                ShipDefinition definition = authoring.definition;
                if (definition == null)
                {
                    Debug.LogError("ShipAuthoring requires a ShipDefinition.", authoring);
                    return;
                }

                // Registered before validation, so editing a broken definition reruns this baker
                // and can clear the error.
                DependsOn(definition);
                if (!definition.TryValidate(out string error))
                {
                    Debug.LogError($"ShipAuthoring requires a valid ShipDefinition: {error}", authoring);
                    return;
                }

                // The destruction VFX prefab is only tracked here, so a change to it also rebakes
                // the ship.
                DependsOn(definition.DestructionVfxPrefab);

                Entity entity = GetEntity(TransformUsageFlags.Dynamic);
                AddComponent<ShipTag>(entity);
                // The 0.01 floor keeps the view size positive: a definition value of 0 or -3 bakes
                // as 0.01.
                AddComponent(entity, new ShipViewSize
                {
                    Value = math.max(0.01f, definition.OrthographicViewSize)
                });
                AddComponent<TeamId>(entity);
                AddComponent(entity, new InteractionCategoryId { Value = InteractionCategory.Ship });
                AddComponent(entity, new TeamMarkerRadiusOffset { Value = authoring.teamMarkerRadiusOffset });
                AddComponent(entity, new GameplayDefinitionId
                {
                    Value = (Unity.Collections.FixedString64Bytes)definition.StableId
                });

                // The fracture source is built from the hull and sprite on this GameObject within
                // the definition's fragment count bounds, and the hull and sprite become
                // dependencies only on success.
                if (SpriteFractureSourceBuilder.TryBuild(
                    authoring.gameObject,
                    definition.StableId,
                    definition.Fracture.MinimumFragmentCount,
                    definition.Fracture.MaximumFragmentCount,
                    out SpriteFractureSource fractureSource,
                    out GameplayHullAuthoring hull,
                    out Sprite sprite))
                {
                    DependsOn(hull);
                    DependsOn(sprite);
                    AddComponent(entity, fractureSource);
                }
                else
                {
                    Debug.LogError("ShipAuthoring requires GameplayHullAuthoring with a SpriteRenderer and sprite.", authoring);
                    return;
                }

                AddComponent<NetworkPlayerInput>(entity);
                AddComponent<WarpEntryState>(entity);
                // These enableable components are added now and switched off, so the ship starts
                // neither suppressed nor terminal and can later be toggled without a structural
                // change.
                AddComponent<GameplaySuppressed>(entity);
                SetComponentEnabled<GameplaySuppressed>(entity, false);
                AddComponent<ShipTerminalState>(entity);
                SetComponentEnabled<ShipTerminalState>(entity, false);
                AddComponent<ActorOwner>(entity);
                // The debris prefab is converted to its own dynamic entity, and that entity goes
                // into the runtime fracture data built from the definition.
                DependsOn(definition.Fracture.DebrisPrefab);
                AddComponent(entity, definition.Fracture.BuildRuntime(
                    GetEntity(definition.Fracture.DebrisPrefab, TransformUsageFlags.Dynamic)));

                AddComponent(entity, new ShipMovementInput { Value = float2.zero });
                AddComponent(entity, new Unity.Physics.PhysicsVelocity { Linear = float3.zero });
                // Each negative tuning value is raised to 0, so a MaxSpeed of -5 bakes as 0 while
                // 12 stays 12.
                AddComponent(entity, new ShipMovementConfig
                {
                    Acceleration = math.max(0f, definition.Acceleration),
                    MaxSpeed = math.max(0f, definition.MaxSpeed),
                    VelocityResponsiveness = math.max(0f, definition.VelocityResponsiveness),
                    Braking = math.max(0f, definition.Braking)
                });
                AddComponent<ShipThrustState>(entity);
                // The definition stores degrees, so 180 degrees per second becomes about 3.1416
                // radians per second.
                AddComponent(entity, new RotationSpeed
                {
                    RadiansPerSecond = math.radians(math.max(0f, definition.TurnSpeedDegrees))
                });
                // The same clamped definition values are kept as a separate baseline, and health
                // is floored at 0.01 so the maximum is never zero.
                AddComponent(entity, new ShipBaseUpgradeStats
                {
                    MaximumHealth = math.max(0.01f, definition.MaximumHealth),
                    RegenerationPercentPerSecond = math.max(0f, definition.RegenerationPercentPerSecond),
                    Acceleration = math.max(0f, definition.Acceleration),
                    MaximumSpeed = math.max(0f, definition.MaxSpeed),
                    TurnSpeedRadians = math.radians(math.max(0f, definition.TurnSpeedDegrees))
                });
                // The initial aim point lies 10 units along the ship's up axis in the XY plane: at
                // position (2, 3) facing up (0, 1) it is (2, 13).
                AddComponent(entity, new ReplicatedAimTarget
                {
                    Value = new float2(authoring.transform.position.x, authoring.transform.position.y)
                        + new float2(authoring.transform.up.x, authoring.transform.up.y) * 10f
                });
            }
        }
    }
}
