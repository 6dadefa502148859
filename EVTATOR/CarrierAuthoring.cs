/*
 * Bakes carrier ships, their drones and hangar markers into entities. The carrier baker validates
 * the carrier definition and collects the hangar markers beneath it. It then writes a config
 * component, default launch, command and fleet-state components, and a slot buffer holding one
 * entry per unit of capacity of each valid hangar. Drone prefabs get only tag and link components
 * with default values. Hangar markers just hand their definition to the carrier baker.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace EVTATOR
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(ShipAuthoring))]
    public sealed class CarrierAuthoring : MonoBehaviour
    {
        [SerializeField, Tooltip("Определение радиуса команд, обзора и построения группы дронов.")]
        private CarrierDefinition definition;

        private sealed class CarrierBaker : Baker<CarrierAuthoring>
        {
            public override void Bake(CarrierAuthoring authoring)
            {
                // Preset so the log still has a reason when the definition is null, because the
                // null check short-circuits and TryValidate never writes the value.
                string error = "definition is missing";
                // Registered as a dependency so that editing the definition asset rebakes the
                // carrier.
                DependsOn(authoring.definition);
                if (authoring.definition == null || !authoring.definition.TryValidate(out error))
                {
                    Debug.LogError("CarrierAuthoring requires a valid definition: " + error, authoring);
                    return;
                }

                // Passing true also collects hangars on inactive children, and a hangar on the
                // carrier's own object is found as well.
                var hangars = authoring.GetComponentsInChildren<CarrierHangarAuthoring>(true);
                if (hangars.Length == 0)
                {
                    Debug.LogError("CarrierAuthoring requires at least one nested hangar.", authoring);
                    return;
                }

                var entity = GetEntity(TransformUsageFlags.Dynamic);
                AddComponent<CarrierTag>(entity);
                AddComponent(entity, new CarrierConfig
                {
                    CommandRadius = authoring.definition.CommandRadius,
                    SensorRadius = authoring.definition.SensorRadius,
                    FormationSpacing = authoring.definition.FormationSpacing,
                    AvoidanceRadius = authoring.definition.AvoidanceRadius,
                    LaunchSpacingSeconds = authoring.definition.LaunchSpacingSeconds,
                    StationaryTargetCursorShift = authoring.definition.StationaryTargetCursorShift,
                    MovingTargetCursorShift = authoring.definition.MovingTargetCursorShift,
                    TargetCursorFullMovingSpeed = authoring.definition.TargetCursorFullMovingSpeed
                });
                AddComponent<CarrierLaunchSchedule>(entity);
                AddComponent<CarrierCommand>(entity);
                AddComponent<CarrierFleetState>(entity);
                // One entry per drone seat: two valid hangars of capacity 2 and 3 give five slots,
                // while an invalid hangar adds none and the carrier is still baked.
                var slots = AddBuffer<CarrierHangarSlot>(entity);
                foreach (var hangar in hangars)
                {
                    // The hangar component, its definition, the drone definition and the drone
                    // prefab are all dependencies, so editing any of them rebakes the carrier.
                    DependsOn(hangar);
                    var hangarDefinition = hangar.Definition;
                    string hangarError = "definition is missing";
                    DependsOn(hangarDefinition);
                    // As above, the preset text survives only when the definition is null; an
                    // invalid hangar is logged and skipped without stopping the others.
                    if (hangarDefinition == null || !hangarDefinition.TryValidate(out hangarError))
                    {
                        Debug.LogError("Invalid carrier hangar: " + hangarError, hangar);
                        continue;
                    }

                    DependsOn(hangarDefinition.Drone);
                    var dronePrefab = hangarDefinition.Drone.Prefab;
                    DependsOn(dronePrefab);
                    // Converted into the carrier's local space; only x and y are kept below, so
                    // launch points lie in the carrier's local XY plane.
                    var localOffset = authoring.transform.InverseTransformPoint(hangar.transform.position);
                    // The hangar's up axis is the launch direction; it is normalized in 3D, so the
                    // stored 2D vector has unit length only when that axis lies in the carrier's
                    // XY plane.
                    var localDirection = authoring.transform.InverseTransformDirection(hangar.transform.up).normalized;
                    var dronePrefabEntity = GetEntity(dronePrefab, TransformUsageFlags.Dynamic);
                    for (var slot = 0; slot < hangarDefinition.Capacity; slot++)
                    {
                        // Each slot starts as a fully healthy docked drone (fraction 1), and every
                        // slot of this hangar shares one drone prefab entity.
                        slots.Add(new CarrierHangarSlot
                        {
                            DronePrefab = dronePrefabEntity,
                            LaunchOffset = new float2(localOffset.x, localOffset.y),
                            LaunchDirection = new float2(localDirection.x, localDirection.y),
                            LaunchDuration = hangarDefinition.LaunchDurationSeconds,
                            DockedHealthFraction = 1f,
                            ReplacementCooldown = hangarDefinition.ReplacementCooldownSeconds
                        });
                    }
                }
            }
        }
    }

    /// <summary>
    /// Drone prefabs must carry this, since CarrierHangarDefinition rejects a drone whose prefab
    /// lacks it.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(ShipAuthoring))]
    [RequireComponent(typeof(HealthAuthoring))]
    public sealed class CarrierDroneAuthoring : MonoBehaviour
    {
        private sealed class CarrierDroneBaker : Baker<CarrierDroneAuthoring>
        {
            /// <summary>
            /// Marks the prefab as both a carrier drone and an AI ship; every component added here
            /// carries default values.
            /// </summary>
            public override void Bake(CarrierDroneAuthoring authoring)
            {
                var entity = GetEntity(TransformUsageFlags.Dynamic);
                AddComponent<CarrierDroneTag>(entity);
                AddComponent<AiShipTag>(entity);
                AddComponent<CarrierDroneLink>(entity);
                AddComponent<PreferredTarget>(entity);
                AddComponent<AiShipFacingIntent>(entity);
            }
        }
    }

    /// <summary>
    /// Marker for a hangar under a carrier; it only exposes its definition, which the carrier baker
    /// reads and validates.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class CarrierHangarAuthoring : MonoBehaviour
    {
        [SerializeField, Tooltip("Definition ангара: prefab и характеристики дрона, вместимость и задержка замены.")]
        private CarrierHangarDefinition definition;

        public CarrierHangarDefinition Definition => definition;
    }
}
