/*
 * Declares the data shared by Unity Entities systems: plain components, dynamic buffer elements,
 * enableable tags, a cleanup component, Netcode RPC commands and a blob layout for an AI state
 * machine. Netcode attributes decide what reaches clients. Members marked GhostField are
 * replicated on ghost entities, and types marked GhostPrefabType.Server exist only on the server's
 * copy of a ghost prefab. Fields without GhostField stay local to whichever world writes them.
 * Almost no logic lives here: the only members with bodies normalize a player name, copy AI actor
 * trait ranges into one struct, and test a digest for all-zero words.
 */
using System;
using System.Numerics;
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Entities.Serialization;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Networking.Transport;
using Unity.Physics;
using Unity.Scenes;
using Unity.Transforms;
using UnityEngine;
using GhostComponentAttribute = Unity.NetCode.GhostComponentAttribute;
using GhostFieldAttribute = Unity.NetCode.GhostFieldAttribute;
using GhostPrefabType = Unity.NetCode.GhostPrefabType;
using IComponentData = Unity.Entities.IComponentData;
using Random = Unity.Mathematics.Random;
using SmoothingAction = Unity.NetCode.SmoothingAction;

namespace EVTATOR
{
public struct ActorOwner : IComponentData
{
    /// <summary>
    /// An Entity in a ghost field is sent as a ghost identity, not as a raw index, so on a client
    /// it names that world's copy of the referenced ghost.
    /// </summary>
    [GhostField]
    public Entity Value;
}

public struct ActorResources : IComponentData
{
    [GhostField]
    public int Value;
}

/// <summary>
/// Values start at 1, so a zero-initialized Kind matches no named member.
/// </summary>
public enum AiActionKind : byte
{
    SelectTarget = 1,
    AimAtTarget = 2,
    Fire = 3,
    ClearTarget = 4
}

/// <summary>
/// PrefabType Server strips this component from client versions of the ghost prefab, so client
/// worlds never hold it. The same holds for every type below that carries this attribute.
/// </summary>
[GhostComponent(PrefabType = GhostPrefabType.Server)]
public struct AiActorAnchor : IComponentData
{
    public Entity Value;
}

/// <summary>
/// Four fields share names with the range pairs in AiActorCharacterRanges. OrbitDirection and
/// OrbitPhaseRadians have no matching range there.
/// </summary>
[GhostComponent(PrefabType = GhostPrefabType.Server)]
public struct AiActorCharacter : IComponentData
{
    public float OrbitDirection;
    public float OrbitPhaseRadians;
    public float ReactionDelaySeconds;
    public float PreferredDistanceOffset;
    public float OrbitalBias;
    public float TargetCommitmentSeconds;
}

/// <summary>
/// A plain struct, not a component, that only groups four float2 pairs so they can travel together.
/// AiActorConfig.GetCharacterRanges fills it.
/// </summary>
public struct AiActorCharacterRanges
{
    public float2 ReactionDelaySeconds;
    public float2 PreferredDistanceOffset;
    public float2 OrbitalBias;
    public float2 TargetCommitmentSeconds;
}

[GhostComponent(PrefabType = GhostPrefabType.Server)]
public struct AiActorEngagementRange : IComponentData
{
    public float Value;
}

[GhostComponent(PrefabType = GhostPrefabType.Server)]
public struct AiActorIntent : IComponentData
{
    public float2 Movement;
    public Entity PreferredTarget;
}

[GhostComponent(PrefabType = GhostPrefabType.Server)]
public struct AiActorRuntimeState : IComponentData
{
    /// <summary>
    /// The state is kept next to its target and two countdowns in seconds, so one component read
    /// gives everything tied to the current state.
    /// </summary>
    public AiActorStateKind State;
    public Entity Target;
    public float ReactionRemainingSeconds;
    public float CommitmentRemainingSeconds;
}

public enum AiActorStateKind : byte
{
    Patrol,
    Chase,
    Engage,
    Return
}

/// <summary>
/// The ship entity is stored separately from the prefabs and definition ids it was made from. The
/// starting pair sits beside the current pair, so both can be known at once.
/// </summary>
public struct AiAgent : IComponentData
{
    public Entity Ship;
    public Entity ShipPrefab;
    public Entity StartingShipPrefab;
    public FixedString64Bytes ShipDefinitionId;
    public FixedString64Bytes StartingShipDefinitionId;
    public uint StableId;
    public uint CharacterSeed;
    public uint ProgressionRandomState;
    public double RespawnAt;
    public byte RespawnPending;
}

public struct AiAgentCharacter : IComponentData
{
    public float PursuitPersistence;
    public float AimErrorRadians;
    public float RetreatHealthFraction;
    public float WanderCenterSeeking;
    public float OrbitDirection;
    public float OrbitalBias;
    public float WanderPhase;
}

public struct AiAgentHome : IComponentData
{
    public float2 Position;
}

/// <summary>
/// A blob is built once and then read-only. BlobArray members store offsets into the blob's own
/// memory, so they must be reached by reference through the blob and never copied out by value.
/// </summary>
public struct AiBehaviorBlob
{
    public int SchemaVersion;
    public int InitialStateIndex;
    /// <summary>
    /// Each State owns its Actions and Transitions. Each Transition owns its own Conditions, so the
    /// whole machine is one nested, self-contained allocation.
    /// </summary>
    public BlobArray<State> States;

    public struct State
    {
        public BlobArray<Action> Actions;
        public BlobArray<Transition> Transitions;
    }

    public struct Transition
    {
        public int DestinationStateIndex;
        public BlobArray<Condition> Conditions;
    }

    /// <summary>
    /// A condition pairs one AiConditionKind with a single float operand and a Negate byte. A
    /// transition may list several of them.
    /// </summary>
    public struct Condition
    {
        public AiConditionKind Kind;
        public byte Negate;
        public float Value;
    }

    public struct Action
    {
        public AiActionKind Kind;
    }
}

[GhostComponent(PrefabType = GhostPrefabType.Server)]
public struct AiBehaviorReference : IComponentData
{
    /// <summary>
    /// BlobAssetReference is a handle to shared blob memory. Copying this component copies the
    /// handle, not the blob, so many entities can point at one behavior.
    /// </summary>
    public BlobAssetReference<AiBehaviorBlob> Value;
}

/// <summary>
/// As with AiActionKind, numbering starts at 1, so a zeroed Kind is none of these.
/// </summary>
public enum AiConditionKind : byte
{
    HasUsableTarget = 1,
    AimErrorAtMost = 2,
    StateTimeAtLeast = 3
}

/// <summary>
/// Both flags are bytes, which keeps the struct blittable and Burst-friendly.
/// </summary>
[GhostComponent(PrefabType = GhostPrefabType.Server)]
public struct AiIntent : IComponentData
{
    public byte AimAtTarget;
    public byte Fire;
}

[GhostComponent(PrefabType = GhostPrefabType.Server)]
public struct AiPredictionConfig : IComponentData
{
    public float Factor;
}

/// <summary>
/// NetworkTick values wrap around, so they are compared with their own methods rather than as raw
/// integers. A default NetworkTick is invalid, so a freshly added component reports no tick yet.
/// </summary>
[GhostComponent(PrefabType = GhostPrefabType.Server)]
public struct AiRuntimeState : IComponentData
{
    public int StateIndex;
    public Entity Target;
    public NetworkTick StateEnteredTick;
    public NetworkTick TargetAcquiredTick;
    public NetworkTick TargetLostTick;
    public NetworkTick NextDecisionTick;
    public byte TargetWasUsable;
}

/// <summary>
/// This config carries no ghost attributes, unlike the timing types around it.
/// </summary>
public struct AiRuntimeTickConfig : IComponentData
{
    public uint SimulationTickRate;
}

/// <summary>
/// The same three timings as AiTimingConfig, but counted in ticks instead of seconds.
/// </summary>
[GhostComponent(PrefabType = GhostPrefabType.Server)]
public struct AiRuntimeTiming : IComponentData
{
    public uint DecisionIntervalTicks;
    public uint MinimumLockTicks;
    public uint LostTargetGraceTicks;
}

/// <summary>
/// Tuning for bot ships. Each float2 holds one pair of bounds per trait. AimErrorDegreesRange is in
/// degrees, while AiAgentCharacter.AimErrorRadians is in radians.
/// </summary>
public struct AiShipAgentConfig : IComponentData
{
    public Entity ShipPrefab;
    public FixedString64Bytes ShipDefinitionId;
    public int ShipsPerTeam;
    public float RespawnDelaySeconds;
    public float CombatAcquisitionRadius;
    public float MiningAcquisitionRadius;
    public float MiningWanderResumeDistance;
    public float2 RetreatHealthFractionRange;
    public float RecoveredHealthFraction;
    public float WanderStepDistance;
    public float WanderArrivalRadius;
    public float2 WanderCenterSeekingRange;
    public float WanderCenterRoamRadius;
    public float CombatInnerRangeFraction;
    public float CombatOuterRangeFraction;
    public float CombatRadialSpeedGain;
    public float CombatOrbitSpeedFraction;
    public float CombatFullThrustVelocityErrorFraction;
    public float BaseArrivalRadius;
    public float2 PursuitPersistenceRange;
    public float2 AimErrorDegreesRange;
    public float MinimumPursuitLeash;
    public float MaximumPursuitLeash;
    public float AbandonedTargetSuppressionSeconds;
    public float2 OrbitalBiasRange;
    public float EnemyBaseSafetyMargin;
    public float ObstacleLookAhead;
    public float ObstacleClearance;
    public float ObstacleAvoidanceWeight;
    public byte PopulationSpawned;
}

public struct AiShipBrainState : IComponentData
{
    public AiShipGoal Goal;
    public Entity Target;
    public float2 CombatOrigin;
    public float2 WanderOrigin;
    public float2 WanderTarget;
    public float2 MiningWanderProgressPosition;
    public Entity SuppressedTarget;
    public double SuppressedUntil;
    public float MiningWanderDistanceRemaining;
    public uint DecisionSequence;
    public byte HasWanderTarget;
}

public struct AiShipFacingIntent : IComponentData
{
    public float2 AimPoint;
    public Entity DrivingWeapon;
    public float WeaponRange;
    public byte IsActive;
}

public enum AiShipGoal : byte
{
    Wander,
    Combat,
    Mine,
    Collect,
    Retreat,
    Recover,
    EngageTarget,
    ChaseAttacker
}

public struct AiShipIntent : IComponentData
{
    public float2 Movement;
    public Entity PreferredTarget;
}

/// <summary>
/// A plain struct, not a component, so it can be stored in native containers, for example as a
/// snapshot of obstacles near a ship.
/// </summary>
public struct AiSteeringObstacle
{
    public Entity Entity;
    public float2 Position;
    public float Radius;
    public byte Team;
    public byte IsBase;
}

[GhostComponent(PrefabType = GhostPrefabType.Server)]
public struct AiTargetingConfig : IComponentData
{
    public float EffectiveRange;
    public float AcquisitionRadius;
    public float RetentionRadius;
    public float MaximumTargetingRadius;
    public float RetentionRangeMultiplier;
    public float SwitchAdvantage;
    public float AimToleranceRadians;
    /// <summary>
    /// A fixed-capacity list stored inline in the component. Its 32-byte budget includes a length
    /// field, so how many priorities fit depends on the size of InteractionCategory.
    /// </summary>
    public FixedList32Bytes<InteractionCategory> CategoryPriorities;
}

/// <summary>
/// Seconds-based counterpart of AiRuntimeTiming.
/// </summary>
[GhostComponent(PrefabType = GhostPrefabType.Server)]
public struct AiTimingConfig : IComponentData
{
    public float DecisionIntervalSeconds;
    public float MinimumLockSeconds;
    public float LostTargetGraceSeconds;
}

public struct AimDirection : IComponentData
{
    public float2 Value;
}

public struct AimTargetPosition : IComponentData
{
    public float2 Value;
}

public enum AsteroidLayerShape : byte
{
    Rectangle,
    Circle
}

public struct AsteroidPhysicsState : IComponentData
{
    public byte IsActive;
}

/// <summary>
/// A cleanup component survives when its entity is destroyed. The entity lingers with only cleanup
/// data until this component is removed, which leaves a window to read LayerId after the asteroid
/// is gone.
/// </summary>
public struct AsteroidPopulationMember : ICleanupComponentData
{
    public byte LayerId;
}

public struct AsteroidResourceDrop : IComponentData
{
    public Entity PickupPrefab;
    public FixedString64Bytes VisualDefinitionId;
    public float ScatterRadius;
    public int Count;
    public int ValuePerPickup;
}

public struct AsteroidSimulationInterestConfig : IComponentData
{
    public float ActivationViewMultiplier;
    public float DeactivationViewMultiplier;
    public float RelativeMotionLookaheadSeconds;
}

/// <summary>
/// A plain struct holding float3 position and velocity plus three radii per interest source. It is
/// not attached to entities itself.
/// </summary>
public struct AsteroidSimulationInterestSource
{
    public float3 Position;
    public float3 Velocity;
    public float ViewSize;
    public float WeaponRange;
    public float CollisionRadius;
}

public struct AsteroidSpawnLayer : IComponentData
{
    public byte Value;
}

/// <summary>
/// As a buffer element, one entity can hold many layer configs in a DynamicBuffer. Each layer
/// carries its own counts, timer and random state.
/// </summary>
public struct AsteroidSpawnLayerConfig : IBufferElementData
{
    public AsteroidLayerShape Shape;
    public byte LayerId;
    public byte InitialPopulationComplete;
    public byte RespawnCooldownArmed;
    public float2 Center;
    public float Radius;
    public float CentralExclusionRadius;
    public float BaseSafeRadius;
    public float DensityPerHundredSquareUnits;
    public float MinimumDistance;
    public float RespawnCooldownSeconds;
    public float MinimumRespawnCooldownSeconds;
    public float MaximumDeficitRespawnMultiplier;
    public float AdditionalRespawnMultiplierPerShip;
    public float SpatialBalanceCellSize;
    public float ShipSpawnExclusionRadius;
    public float NoiseScale;
    public float NoiseInfluence;
    public float2 NoiseOffset;
    public int TargetCount;
    public int CurrentCount;
    public double NextSpawnTime;
    public uint RandomState;
}

/// <summary>
/// Each variant is tagged with a LayerId, so one flat buffer can hold variants for several layers
/// side by side.
/// </summary>
public struct AsteroidSpawnVariant : IBufferElementData
{
    public float MaximumSizeIncrease;
    public Entity Prefab;
    public Entity ResourcePickupPrefab;
    public float Weight;
    public byte LayerId;
    public FixedString64Bytes DefinitionId;
    public float MaximumHealth;
    public float CollisionRadius;
    public float CollisionDamage;
    public float CollisionMass;
    public int ResourcePickupCount;
    public int ResourceValuePerPickup;
    public FractureProfile Fracture;
    public SpriteFractureSource FractureSource;
}

public struct AsteroidSpawnerConfig : IComponentData
{
    public Entity AsteroidPrefab;
    public int TargetCount;
    public float2 Center;
    public float2 AreaSize;
    public float MinimumDistance;
    public float SafeRadius;
    public uint Seed;
}

public struct AsteroidSpawnerRandom : IComponentData
{
    public uint State;
}

public struct AsteroidVisualConfig : IComponentData
{
    public float2 Scale;
    public float4 Color;
}

public struct BaseDefenseZone : IComponentData
{
    [GhostField]
    public float Radius;
}

public struct BaseSafeZone : IComponentData
{
    [GhostField]
    public float Radius;
    public float RegenerationMultiplier;
}

public struct BaseSpawnPoint : IBufferElementData
{
    public TeamId Team;
    public float2 Position;
}

public struct BotDesiredPopulation : IBufferElementData
{
    public TeamId Team;
    public int Count;
}

public struct BotNicknameEntry : IBufferElementData
{
    public FixedString32Bytes Value;
}

public struct BotSessionLink : IComponentData
{
    public Entity Session;
}

public struct ClientShipSelectionState : IComponentData
{
    public ShipSelectionResultCode Code;
    public FixedString64Bytes CurrentDefinitionId;
    public FixedString64Bytes RequestedDefinitionId;
    public uint Sequence;
}

public struct CollisionCooldown : IComponentData
{
    public float Remaining;
}

public struct CollisionDamage : IComponentData
{
    public float Value;
}

public struct CollisionMass : IComponentData
{
    /// <summary>
    /// Quantization 100 sends the value as an integer in hundredths. A mass of 1.234 reaches
    /// clients as 123, read back as 1.23. The same applies to CollisionRadius.
    /// </summary>
    [GhostField(Quantization = 100)]
    public float Value;
}

public struct CollisionPreStepVelocity : IComponentData
{
    public float3 Linear;
}

public struct CollisionRadius : IComponentData
{
    [GhostField(Quantization = 100)]
    public float Value;
}

public struct CollisionResponseConfig : IComponentData
{
    public float ReferenceSpeed;
    public float ReferenceMass;
    public float MinimumImpactSpeed;
    public float MaximumImpactDamage;
    public float SustainedDamagePerSecond;
    public float CrumbSpeedThreshold;
    public float CrumbParticlesPerSpeed;
    public float CrumbEventInterval;
    public byte MaximumParticlesPerEvent;
}

/// <summary>
/// A buffer element recording one collision between two entities, with contact position, normal and
/// a particle count capped at 255 by its byte type.
/// </summary>
public struct CollisionVfxEvent : IBufferElementData
{
    public Entity First;
    public Entity Second;
    public float3 Position;
    public float3 Normal;
    public byte ParticleCount;
}

public struct ContinuousLaserBaseStats : IComponentData
{
    public float DamagePerSecond;
    public float MaximumRange;
    public float FalloffStartDistance;
    public float ContactRampDuration;
}

public struct ContinuousLaserConfig : IComponentData
{
    public float DamagePerSecond;
    public float MaximumRange;
    public float BeamRadius;
    public float DamageTickInterval;
    public float FalloffStartDistance;
    public float MinimumDamageMultiplier;
    public float ContactRampDuration;
    public float InitialContactDamageMultiplier;
}

/// <summary>
/// SendDataForChildEntity lets this component replicate even when it sits on a child entity of a
/// ghost, such as a weapon under a ship.
/// </summary>
[GhostComponent(SendDataForChildEntity = true)]
public struct ContinuousLaserState : IComponentData
{
    /// <summary>
    /// ContactTarget, ContactSeconds and TickRemaining have no GhostField. They stay at whatever
    /// the local world writes and are never sent.
    /// </summary>
    public Entity ContactTarget;
    public float ContactSeconds;
    public float TickRemaining;

    [GhostField]
    public byte IsFiring;
    [GhostField]
    public byte HasContact;
    /// <summary>
    /// Interpolate smoothing blends EndPosition between received snapshots on clients instead of
    /// jumping to each new value.
    /// </summary>
    [GhostField(
        Smoothing = SmoothingAction.Interpolate)]
    public float2 EndPosition;
}

/// <summary>
/// ExpiresAt is a double, matching the double time stamps used in AiAgent.RespawnAt and
/// AiShipBrainState.SuppressedUntil.
/// </summary>
public struct CredentialExpiryTombstone : IComponentData
{
    public CredentialDigest Digest;
    public double ExpiresAt;
}

public struct Damage : IComponentData
{
    public float Value;
}

public struct DamageEvent : IBufferElementData
{
    public Entity Target;
    public Entity Source;
    public float Value;
}

public struct DebrisHitState : IComponentData
{
    [GhostField]
    public uint Sequence;
    [GhostField]
    public float3 Position;
    [GhostField]
    public FixedString64Bytes WeaponDefinitionId;
    [GhostField]
    public byte TeamId;
    [GhostField]
    public int ShotNetworkId;
    [GhostField]
    public int ShotMountIndex;
    [GhostField]
    public uint ShotSequence;
}

[GhostComponent(PrefabType = GhostPrefabType.Server)]
public struct DebrisLifetime : IComponentData
{
    public float Remaining;
}

public struct DebrisLinearDeceleration : IComponentData
{
    [GhostField]
    public float Value;
}

public struct DebrisSpawnOrder : IComponentData
{
    public uint Value;
}

public struct DebrisVisual : IComponentData
{
    [GhostField]
    public DestructionTargetKind SourceKind;
    [GhostField]
    public float LifetimeSeconds;
    [GhostField]
    public FixedString64Bytes DefinitionId;
    [GhostField]
    public uint LayoutSeed;
    [GhostField]
    public byte FragmentCount;
    [GhostField]
    public byte FragmentIndex;
    [GhostField]
    public byte TeamId;
    [GhostField]
    public float SourceScale;
}

/// <summary>
/// A Flags enum with one bit per observation. Required combines all four bits into 15, so a value
/// contains Required only when every bit is set. For example, 7 (ship, movement, fire) still lacks
/// PickupCollected.
/// </summary>
[Flags]
public enum DeploymentSmokeEvidence : byte
{
    None = 0,
    ShipAcquired = 1 << 0,
    MovementObserved = 1 << 1,
    FireObserved = 1 << 2,
    PickupCollected = 1 << 3,
    Required = ShipAcquired | MovementObserved | FireObserved | PickupCollected
}

/// <summary>
/// Netcode generates serialization for IRpcCommand structs field by field. A received RPC shows up
/// as an entity in the receiving world.
/// </summary>
public struct DeploymentSmokeProofRequestRpc : IRpcCommand
{
    public int ClientIndex;
    public byte CompletionRequested;
}

public struct DeploymentSmokeProofResultRpc : IRpcCommand
{
    public int ClientIndex;
    public byte IsFinal;
    public byte Succeeded;
    public DeploymentSmokeEvidence Evidence;
}

public struct DestructionEvent : IBufferElementData
{
    public Entity DestroyedEntity;
    public float3 Position;
    public DestructionReason Reason;
    public DestructionTargetKind TargetKind;
    public Entity SourceOwner;
    public float CollisionRadius;
    public float CollisionMass;
    public float2 Velocity;
    public quaternion Rotation;
    public float Scale;
    public TeamId Team;
    public SpriteFractureSource FractureSource;
    public byte HasFracture;
    public FractureProfile Profile;
    public int LostResources;
    public int TransferredResources;
}

public enum DestructionReason : byte
{
    Damage
}

public enum DestructionTargetKind : byte
{
    Unknown,
    Player,
    Asteroid,
    DefenseDrone
}

[GhostComponent(PrefabType = GhostPrefabType.Server)]
public struct AiActorConfig : IComponentData
{
    public float AcquisitionRadius;
    public float PatrolRadius;
    public float PatrolRadialCorrection;
    public float ChaseLeashRadius;
    public float ReturnArrivalRadius;
    public float InnerRangeFactor;
    public float OuterRangeFactor;
    public float EngageExitRangeFactor;
    public float2 ReactionDelaySecondsRange;
    public float2 PreferredDistanceOffsetRange;
    public float2 OrbitalBiasRange;
    public float2 TargetCommitmentSecondsRange;

    /// <summary>
    /// Copies the four range pairs into one AiActorCharacterRanges, returned by value.
    /// OrbitDirection and OrbitPhaseRadians get no range from it.
    /// </summary>
    public AiActorCharacterRanges GetCharacterRanges()
    {
        return new AiActorCharacterRanges
        {
            ReactionDelaySeconds = ReactionDelaySecondsRange,
            PreferredDistanceOffset = PreferredDistanceOffsetRange,
            OrbitalBias = OrbitalBiasRange,
            TargetCommitmentSeconds = TargetCommitmentSecondsRange
        };
    }
}

[GhostComponent(PrefabType = GhostPrefabType.Server)]
public struct AiShipTag : IComponentData
{
}

public struct AsteroidTag : IComponentData
{
}

/// <summary>
/// An enableable component can be switched on and off per entity without a structural change.
/// Queries skip entities where it is disabled.
/// </summary>
[GhostComponent(PrefabType = GhostPrefabType.Server)]
public struct AutomaticWeaponControl : IComponentData, IEnableableComponent
{
}

[GhostComponent(PrefabType = GhostPrefabType.Server)]
public struct AutomaticWeaponHost : IComponentData
{
}

public struct BaseTag : IComponentData
{
}

public struct CarrierDroneTag : IComponentData
{
}

public struct CarrierTag : IComponentData
{
}

public struct CopyOwnerAimTarget : IComponentData
{
}

/// <summary>
/// The 128-bit offer id is split into two ulongs. CredentialOfferRpc below carries the same three
/// fields.
/// </summary>
public struct CredentialCommitRpc : IRpcCommand
{
    public FixedString64Bytes Credential;
    public ulong OfferIdLow;
    public ulong OfferIdHigh;
}

/// <summary>
/// A 256-bit value held as four ulong words.
/// </summary>
public struct CredentialDigest
{
    public ulong Value0;
    public ulong Value1;
    public ulong Value2;
    public ulong Value3;

    /// <summary>
    /// OR-ing the four words is zero only when every word is zero. A digest with just Value3 = 1 is
    /// not empty.
    /// </summary>
    public bool IsEmpty => (Value0 | Value1 | Value2 | Value3) == 0;
}

public struct CredentialOfferRpc : IRpcCommand
{
    public FixedString64Bytes Credential;
    public ulong OfferIdLow;
    public ulong OfferIdHigh;
}

public struct DefenseDroneTag : IComponentData
{
}

public struct FollowOwnerRotation : IComponentData
{
    public byte VisibleAllowed;
    public byte HiddenAllowed;
}

/// <summary>
/// GhostEnabledBit replicates the enabled state itself, and PrefabType All keeps the component on
/// both server and client prefabs. Clients therefore see whether suppression is on.
/// </summary>
[GhostComponent(PrefabType = GhostPrefabType.All)]
[GhostEnabledBit]
public struct GameplaySuppressed : IComponentData, IEnableableComponent
{
}

public struct KineticWeaponTag : IComponentData
{
}

[GhostComponent(PrefabType = GhostPrefabType.Server)]
public struct ManualWeaponControl : IComponentData, IEnableableComponent
{
}

public struct MissileTag : IComponentData
{
}

public struct NeutralDebrisTag : IComponentData
{
}

/// <summary>
/// Only Value is replicated. IsAssigned stays local to the world that sets it.
/// </summary>
public struct PlayerName : IComponentData
{
    [GhostField]
    public FixedString64Bytes Value;
    public byte IsAssigned;

    /// <summary>
    /// Formatting with the invariant culture keeps the digits the same on every locale. Id 7 gives
    /// "Pilot 7", and even the largest uint adds only ten digits.
    /// </summary>
    public static FixedString64Bytes CreateDefault(uint id)
    {
        return new FixedString64Bytes("Pilot " + id.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }

    public static FixedString64Bytes Normalize(FixedString64Bytes requested, uint id)
    {
        // Control characters are dropped and the ends trimmed; a name left empty takes the default
        // built from the id.
        string text = requested.ToString();
        // The builder is sized to the input, since filtering only ever removes characters.
        var builder = new System.Text.StringBuilder(text.Length);
        for (int i = 0; i < text.Length; i++)
        {
            // Tabs and newlines are control characters. For "\tAce \n", the loop keeps "Ace ".
            if (!char.IsControl(text[i]))
                builder.Append(text[i]);
        }
        // Trim also removes non-control whitespace, such as plain spaces, so "Ace " becomes "Ace".
        // Input made only of spaces and control characters ends up empty here.
        string name = builder.ToString().Trim();
        // The kept text is never longer than the requested name, which already fit in a
        // FixedString64Bytes, so converting it back stays within capacity.
        return name.Length == 0 ? CreateDefault(id) : new FixedString64Bytes(name);
    }
}

[GhostComponent(PrefabType = GhostPrefabType.Server)]
public struct PlayerWeaponControl : IComponentData
{
}

public struct ProjectileBlockerTag : IComponentData
{
}

public struct ProjectileTag : IComponentData
{
}

public struct PublicServerInviteSent : IComponentData
{
}

public struct ResourcePickupTag : IComponentData
{
}

public struct ShipTag : IComponentData
{
}

public struct WeaponTag : IComponentData
{
}
}
