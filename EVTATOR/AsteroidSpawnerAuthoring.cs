/*
 * Bakes one spawner entity from the GameField section of a GameBalanceCatalog. The entity gets a
 * zero-gravity physics step and configs for the field, asteroid simulation interest and collision
 * response. It also gets a buffer of base spawn points and two asteroid layers, outer rectangle
 * and central circle, each with weighted variants. A missing or invalid catalog logs an error and
 * adds nothing. Every seed passes through NormalizeSeed, because Unity.Mathematics.Random does not
 * accept a zero state.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using UnityEngine;

namespace EVTATOR
{
    public sealed class AsteroidSpawnerAuthoring : MonoBehaviour
    {
        /// <summary>
        /// Serialized reference to the balance asset that supplies every value baked below.
        /// </summary>
        [SerializeField] private GameBalanceCatalog catalog;

        public GameBalanceCatalog Catalog => catalog;

        private sealed class AsteroidSpawnerBaker : Baker<AsteroidSpawnerAuthoring>
        {
            public override void Bake(AsteroidSpawnerAuthoring authoring)
            {
                // This message is reported only when the catalog is null. Otherwise TryValidate
                // overwrites it with its own error.
                var catalogError = "Game balance catalog is missing.";
                // The dependency is registered before the null and validity check, so assigning or
                // fixing the catalog triggers a rebake.
                DependsOn(authoring.catalog);
                if (authoring.catalog == null || !authoring.catalog.TryValidate(out catalogError))
                {
                    Debug.LogError(
                        $"AsteroidSpawnerAuthoring requires a valid GameBalanceCatalog: {catalogError}",
                        authoring);
                    return;
                }

                DependsOn(authoring.catalog);
                var field = authoring.catalog.GameField;
                // The game field asset is tracked separately, so editing it also rebakes the
                // spawner.
                DependsOn(field);

                // TransformUsageFlags.None means this config-only entity gets no transform
                // components.
                var entity = GetEntity(TransformUsageFlags.None);
                var spawnerSeed = NormalizeSeed(field.BaseSeed);
                // Starts from the default physics step, then sets gravity to zero.
                // SynchronizeCollisionWorld = 1 asks the physics step to bring the collision world
                // up to date after stepping.
                var physicsStep = PhysicsStep.Default;
                physicsStep.Gravity = float3.zero;
                physicsStep.SynchronizeCollisionWorld = 1;
                AddComponent(entity, physicsStep);

                // BasesSpawned starts at 0, and the base random state uses the same normalized
                // seed that places the base spawn points below.
                AddComponent(entity, new GameFieldConfig
                {
                    BasePrefab = GetEntity(field.BasePrefab, TransformUsageFlags.Dynamic),
                    DefenseDronePrefab = GetEntity(field.DefenseDronePrefab, TransformUsageFlags.Dynamic),
                    DefenseDroneCountPerBase = field.DefenseDroneCountPerBase,
                    FieldSize = new float2(field.FieldSize.x, field.FieldSize.y),
                    ReturnBandWidth = field.ReturnBandWidth,
                    OutwardVelocityDampingExponent = field.OutwardVelocityDampingExponent,
                    ReturnAcceleration = field.ReturnAcceleration,
                    BaseSpawnScatterRadius = field.BaseSpawnScatterRadius,
                    BaseSafeRadius = field.BaseSafeRadius,
                    WarpEntryDuration = field.WarpEntryDuration,
                    WarpEntryOutsideDistance = field.WarpEntryOutsideDistance,
                    BaseRandomState = spawnerSeed,
                    BasesSpawned = 0
                });
                AddComponent(entity, new AsteroidSimulationInterestConfig
                {
                    ActivationViewMultiplier = field.AsteroidPhysicsActivationViewMultiplier,
                    DeactivationViewMultiplier = field.AsteroidPhysicsDeactivationViewMultiplier,
                    RelativeMotionLookaheadSeconds = field.AsteroidPhysicsRelativeMotionLookaheadSeconds
                });
                AddComponent(entity, new CollisionResponseConfig
                {
                    ReferenceSpeed = field.CollisionReferenceSpeed,
                    ReferenceMass = field.CollisionReferenceMass,
                    MinimumImpactSpeed = field.CollisionMinimumImpactSpeed,
                    MaximumImpactDamage = field.CollisionMaximumImpactDamage,
                    SustainedDamagePerSecond = field.CollisionSustainedDamagePerSecond,
                    CrumbSpeedThreshold = field.CollisionCrumbSpeedThreshold,
                    CrumbParticlesPerSpeed = field.CollisionCrumbParticlesPerSpeed,
                    CrumbEventInterval = field.CollisionCrumbEventInterval,
                    MaximumParticlesPerEvent = (byte)field.CollisionMaximumParticlesPerEvent
                });

                // Adds one spawn point per configured base. Team values start at 1, so with
                // BaseCount 3 the teams are 1, 2 and 3. A BaseCount of 0 leaves the buffer empty.
                var basePoints = AddBuffer<BaseSpawnPoint>(entity);
                for (var index = 0; index < field.BaseCount; index++)
                {
                    basePoints.Add(new BaseSpawnPoint
                    {
                        Team = new TeamId { Value = (byte)(index + 1) },
                        Position = GameFieldLayout.GetConfiguredBasePosition(
                            field.BaseCount,
                            index,
                            new float2(field.FieldSize.x, field.FieldSize.y),
                            field.BaseSafeRadius,
                            field.RippleSpacing,
                            field.BaseDistance,
                            spawnerSeed)
                    });
                }

                // Layers and variants live in separate buffers and are linked by LayerId: the
                // outer layer is 0 and the central layer is 1.
                var layers = AddBuffer<AsteroidSpawnLayerConfig>(entity);
                var variants = AddBuffer<AsteroidSpawnVariant>(entity);
                AddLayer(layers, variants, field, field.OuterLayer, 0, AsteroidLayerShape.Rectangle);
                AddLayer(layers, variants, field, field.CentralLayer, 1, AsteroidLayerShape.Circle);
            }

            /// <summary>
            /// Adds one layer config, then appends that layer's valid variants tagged with its
            /// layer id. Variants whose prefab cannot produce a fracture source are logged and
            /// skipped, but the layer itself is still added.
            /// </summary>
            private void AddLayer(
                DynamicBuffer<AsteroidSpawnLayerConfig> layers,
                DynamicBuffer<AsteroidSpawnVariant> variants,
                GameFieldDefinition field,
                AsteroidLayerDefinition layer,
                byte layerId,
                AsteroidLayerShape shape)
            {
                // The exclusion is the central circle's radius plus the outer layer's clearance; a
                // radius of 50 with a clearance of 10 gives 60. It is computed for both shapes but
                // applied only to the rectangle.
                var centralExclusion = field.CentralLayer.Radius + field.OuterLayer.CentralExclusionClearance;
                // The rectangle area is the field minus the central exclusion and the base safe
                // zones, while the circle uses only its radius. TargetCount below is derived from
                // this area and the layer's density.
                var area = shape == AsteroidLayerShape.Rectangle
                    ? GameFieldLayout.GetOuterUsableArea(
                        new float2(field.FieldSize.x, field.FieldSize.y),
                        centralExclusion,
                        field.BaseCount,
                        field.BaseSafeRadius + layer.BaseSafeZoneClearance)
                    : GameFieldLayout.GetCircleArea(layer.Radius);

                layers.Add(new AsteroidSpawnLayerConfig
                {
                    Shape = shape,
                    LayerId = layerId,
                    InitialPopulationComplete = 0,
                    RespawnCooldownArmed = 0,
                    Center = float2.zero,
                    Radius = shape == AsteroidLayerShape.Circle ? layer.Radius : 0f,
                    CentralExclusionRadius = shape == AsteroidLayerShape.Rectangle ? centralExclusion : 0f,
                    BaseSafeRadius = field.BaseSafeRadius + layer.BaseSafeZoneClearance,
                    DensityPerHundredSquareUnits = layer.DensityPerHundredSquareUnits,
                    MinimumDistance = layer.MinimumDistance,
                    RespawnCooldownSeconds = layer.RespawnCooldownSeconds,
                    MinimumRespawnCooldownSeconds = layer.MinimumRespawnCooldownSeconds,
                    MaximumDeficitRespawnMultiplier = layer.MaximumDeficitRespawnMultiplier,
                    AdditionalRespawnMultiplierPerShip = layer.AdditionalRespawnMultiplierPerShip,
                    SpatialBalanceCellSize = layer.SpatialBalanceCellSize,
                    ShipSpawnExclusionRadius = layer.ShipSpawnExclusionRadius,
                    NoiseScale = layer.NoiseScale,
                    NoiseInfluence = layer.NoiseInfluence,
                    NoiseOffset = GetNoiseOffset(layer.Seed),
                    TargetCount = GameFieldLayout.CalculateTargetCount(area, layer.DensityPerHundredSquareUnits),
                    NextSpawnTime = 0d,
                    RandomState = NormalizeSeed(layer.Seed)
                });

                // A null variant list leaves the layer config in place with no variants.
                var variantDefinitions = layer.Variants;
                if (variantDefinitions == null)
                {
                    return;
                }

                foreach (var entry in variantDefinitions)
                {
                    var definition = entry.Definition;
                    // Dependencies are registered before TryBuild, so fixing a prefab that failed
                    // to build triggers a rebake.
                    DependsOn(definition);
                    DependsOn(definition.DestructionVfxPrefab);
                    DependsOn(definition.Fracture.DebrisPrefab);
                    DependsOn(definition.Prefab);
                    // On failure the variant is skipped with an error, and the remaining entries
                    // are still processed.
                    if (!SpriteFractureSourceBuilder.TryBuild(
                            definition.Prefab,
                            definition.StableId,
                            definition.Fracture.MinimumFragmentCount,
                            definition.Fracture.MaximumFragmentCount,
                            out var bakedFractureSource,
                            out var fractureHull,
                            out var fractureSprite))
                    {
                        Debug.LogError(
                            $"{definition.name} requires GameplayHullAuthoring with a SpriteRenderer and sprite.",
                            definition);
                        continue;
                    }

                    // The hull and sprite returned by TryBuild are tracked too, so edits to them
                    // rebake the baked fracture source.
                    DependsOn(fractureHull);
                    DependsOn(fractureSprite);
                    variants.Add(new AsteroidSpawnVariant
                    {
                        LayerId = layerId,
                        Prefab = GetEntity(definition.Prefab, TransformUsageFlags.Dynamic),
                        ResourcePickupPrefab = GetEntity(definition.ResourcePickupPrefab, TransformUsageFlags.Dynamic),
                        Weight = entry.Weight,
                        DefinitionId = definition.StableId,
                        MaximumHealth = definition.MaximumHealth,
                        MaximumSizeIncrease = definition.MaximumSizeIncrease,
                        CollisionRadius = definition.CollisionRadius,
                        CollisionDamage = definition.CollisionDamage,
                        CollisionMass = definition.CollisionMass,
                        ResourcePickupCount = definition.ResourcePickupCount,
                        ResourceValuePerPickup = definition.ResourceValuePerPickup,
                        Fracture = definition.Fracture.BuildRuntime(
                            GetEntity(definition.Fracture.DebrisPrefab, TransformUsageFlags.Dynamic)),
                        FractureSource = bakedFractureSource
                    });
                }
            }

            /// <summary>
            /// Maps 0 to 1 and returns any other seed unchanged.
            /// </summary>
            private static uint NormalizeSeed(uint seed)
            {
                return seed == 0 ? 1u : seed;
            }

            /// <summary>
            /// XORs the seed with a fixed constant, normalizes the result and draws an offset in
            /// [-1000, 1000) on each axis.
            /// </summary>
            private static float2 GetNoiseOffset(uint seed)
            {
                var random = new Unity.Mathematics.Random(NormalizeSeed(seed ^ 0x9E3779B9u));
                return random.NextFloat2(-1000f, 1000f);
            }
        }
    }
}
