/*
 * Bakes a weapon GameObject into an entity holding its owner, input source, aim, control and
 * fire-effect data. Bake first checks for a parent WeaponOwnerAuthoring, a matching explicit
 * owner, a valid WeaponDefinition and, for automatic or ship weapons, a usable behaviour. If any
 * check fails it logs an error and returns before adding a component. It then classifies the
 * weapon as player ship, host turret or manual, and adds aiming by mount mode plus control
 * components, using AddAutomaticControl for ship and host weapons. Last, the fire effect's type
 * selects BakeKinetic or BakeLaser, which clamp authored values into live config and base stats.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Read from the WeaponDefinition: FixedForward weapons get FollowOwnerRotation, while Turret
    /// weapons get their own aim target, direction, turn speed and local rotation.
    /// </summary>
    public enum WeaponMountMode : byte
    {
        FixedForward = 0,
        Turret = 1
    }

    /// <summary>
    /// The serialized owner reference is only checked, never used to choose the owner; the owner
    /// entity always comes from the nearest parent WeaponOwnerAuthoring.
    /// </summary>
    public sealed class WeaponAuthoring : MonoBehaviour
    {
        [SerializeField, Tooltip("Явная ссылка на владельца оружия; при запекании фактический владелец определяется по иерархии.")]
        private WeaponOwnerAuthoring owner;
        [SerializeField, Tooltip("ScriptableObject с механикой и визуальным префабом оружия.")]
        private WeaponDefinition definition;

        /// <summary>
        /// May return null, since the presence of a definition is only checked when baking.
        /// </summary>
        public WeaponDefinition Definition => definition;

        private sealed class WeaponBaker : Baker<WeaponAuthoring>
        {
            public override void Bake(WeaponAuthoring authoring)
            {
                // Without a parent owner there is no entity to attach the weapon to, so baking
                // stops with an error.
                WeaponOwnerAuthoring parentOwner = GetComponentInParent<WeaponOwnerAuthoring>();
                if (parentOwner == null)
                {
                    Debug.LogError(
                        "WeaponAuthoring requires a WeaponOwnerAuthoring in its parent hierarchy.",
                        authoring);
                    return;
                }

                // Setting a different owner is an error rather than a redirect, and leaving the
                // field null is accepted.
                if (authoring.owner != null && authoring.owner != parentOwner)
                {
                    Debug.LogError(
                        "WeaponAuthoring owner override must match the nearest parent WeaponOwnerAuthoring.",
                        authoring);
                    return;
                }

                WeaponDefinition weaponDefinition = authoring.definition;
                if (weaponDefinition == null)
                {
                    Debug.LogError("WeaponAuthoring requires a WeaponDefinition.", authoring);
                    return;
                }

                // The dependency is registered before validation, so fixing an invalid definition
                // asset triggers a rebake.
                DependsOn(weaponDefinition);
                if (!weaponDefinition.TryValidate(out string weaponError))
                {
                    Debug.LogError(
                        $"WeaponAuthoring requires a valid WeaponDefinition: {weaponError}",
                        authoring);
                    return;
                }

                // Rebake when the fire effect changes too, since the fields of both assets are
                // copied into components below.
                DependsOn(weaponDefinition.FireEffect);
                // The weapon entity is requested with WorldSpace as well as Dynamic, while the
                // owner only needs Dynamic.
                Entity weaponEntity = GetEntity(TransformUsageFlags.Dynamic | TransformUsageFlags.WorldSpace);
                Entity ownerEntity = GetEntity(parentOwner, TransformUsageFlags.Dynamic);
                AutomaticWeaponHostAuthoring automaticHost = GetComponentInParent<AutomaticWeaponHostAuthoring>();
                // A host counts only when it sits on the same GameObject as the nearest owner; a
                // host higher up, above some other owner, does not make this weapon automatic.
                bool isAutomatic = automaticHost != null && automaticHost.GetComponent<WeaponOwnerAuthoring>() == parentOwner;
                ShipAuthoring shipAuthoring = parentOwner.GetComponent<ShipAuthoring>();
                // A ShipAuthoring on the owner marks a player ship weapon, which ends up with both
                // manual and automatic control whether or not a host exists.
                bool isPlayerShipWeapon = shipAuthoring != null;
                // Ship weapons take the ship's behaviour and ignore any host; other weapons take
                // the host's behaviour, or null when there is no host.
                AiBehaviorDefinition automaticBehavior = isPlayerShipWeapon
                    ? shipAuthoring.AutomaticWeaponBehavior
                    : automaticHost != null ? automaticHost.Behavior : null;
                // In the check below, && binds tighter than ||. It rejects an automatic or ship
                // weapon with no behaviour, or a ship weapon whose behaviour fails validation; a
                // null ship behaviour is caught by the first part, so TryValidate is never called
                // on null.
                DependsOn(automaticBehavior);
                // A player weapon needs its automatic control, so an invalid ship behaviour
                // rejects the weapon as a whole.
                if ((isAutomatic || isPlayerShipWeapon) && automaticBehavior == null ||
                    isPlayerShipWeapon && !automaticBehavior.TryValidate(out _))
                {
                    Debug.LogError("Automatic weapon requires a valid host behavior.", authoring);
                    return;
                }

                AddComponent<WeaponTag>(weaponEntity);
                // The StableId is copied into a fixed-size string because an unmanaged component
                // cannot hold a managed string.
                AddComponent(weaponEntity, new GameplayDefinitionId
                {
                    Value = new FixedString64Bytes(weaponDefinition.StableId)
                });
                AddComponent(weaponEntity, new WeaponOwner { Value = ownerEntity });
                // Host turrets read input from their own entity, which gets its own FireInput in
                // AddAutomaticControl; ship and manual weapons read the owner's FireInput baked by
                // WeaponOwnerAuthoring.
                AddComponent(weaponEntity, new WeaponInputSource
                {
                    Value = isAutomatic && !isPlayerShipWeapon ? weaponEntity : ownerEntity
                });
                // Only the local x and y of the transform are kept; z is dropped, matching the
                // float2 values used throughout.
                AddComponent(weaponEntity, new WeaponMountOffset
                {
                    Value = new float2(authoring.transform.localPosition.x, authoring.transform.localPosition.y)
                });
                AddComponent(weaponEntity, new WeaponMuzzleOffset
                {
                    Value = new float2(weaponDefinition.MuzzleOffset.x, weaponDefinition.MuzzleOffset.y)
                });
                // Clamped to at least 1, so a multiplier of 0.5 bakes as 1 and 2 stays 2.
                AddComponent(weaponEntity, new ResourceYieldMultiplier
                {
                    Value = math.max(1f, weaponDefinition.FireEffect.ResourceYieldMultiplier)
                });
                // Negative turn speeds clamp to 0 before conversion, so -30 bakes as 0 and 90 as
                // about 1.571 radians.
                AddComponent(weaponEntity, new WeaponBaseUpgradeStats
                {
                    TurnSpeedRadians = math.radians(math.max(0f, weaponDefinition.TurnSpeedDegrees))
                });
                // Aim error is clamped to 0..180 degrees before conversion, so 200 bakes as pi and
                // -5 as 0.
                AddComponent(weaponEntity, new WeaponShotSpread
                {
                    MaximumRadians = math.radians(math.clamp(weaponDefinition.AimErrorDegrees, 0f, 180f))
                });
                AddComponent(weaponEntity, new WeaponShotSequence());

                if (weaponDefinition.MountMode == WeaponMountMode.FixedForward)
                {
                    // An AI hull's fixed weapon may fire while the hull is visible, not while it
                    // is hidden (suppressed); AiWeaponFireGateSystem reads these flags.
                    AddComponent(weaponEntity, new FollowOwnerRotation { VisibleAllowed = 1, HiddenAllowed = 0 });
                    // Only fixed weapons with automatic control get an initial aim target here; a
                    // purely manual fixed weapon gets none.
                    if (isAutomatic || isPlayerShipWeapon)
                        AddFixedAutomaticAiming(authoring, weaponEntity);
                }
                else
                {
                    // Manual aim applies to ship weapons and hostless weapons, automatic aim to
                    // ship weapons and host turrets, so a ship turret gets both.
                    AddTurretAiming(
                        authoring,
                        weaponDefinition,
                        weaponEntity,
                        hasManualAim: !isAutomatic || isPlayerShipWeapon,
                        hasAutomaticAim: isAutomatic || isPlayerShipWeapon);
                }

                // A ship weapon carries PlayerWeaponControl, ManualWeaponControl and the automatic
                // components together, tagged with the Ship category; host turrets use the Turret
                // category.
                if (isPlayerShipWeapon)
                {
                    AddComponent<PlayerWeaponControl>(weaponEntity);
                    AddComponent<ManualWeaponControl>(weaponEntity);
                    AddAutomaticControl(
                        automaticBehavior,
                        weaponDefinition,
                        weaponEntity,
                        InteractionCategory.Ship);
                    // Automatic control is baked but disabled, so the ship weapon starts manual
                    // and can switch later by enabling the component, without a structural change.
                    SetComponentEnabled<AutomaticWeaponControl>(weaponEntity, false);
                }
                else if (isAutomatic)
                {
                    AddAutomaticControl(
                        automaticBehavior,
                        weaponDefinition,
                        weaponEntity,
                        InteractionCategory.Turret);
                }
                else
                {
                    AddComponent<ManualWeaponControl>(weaponEntity);
                }

                // A fire effect of any other type adds no firing components, leaving the weapon
                // without cooldown, projectile or laser data.
                switch (weaponDefinition.FireEffect)
                {
                    case KineticFireEffectDefinition kinetic:
                        BakeKinetic(weaponEntity, kinetic);
                        break;
                    case ContinuousLaserEffectDefinition laser:
                        BakeLaser(weaponEntity, laser);
                        break;
                }
            }

            /// <summary>
            /// Seeds the aim target one unit along the weapon's world up vector; at position (4,0)
            /// facing up, the target starts at (4,1).
            /// </summary>
            private void AddFixedAutomaticAiming(WeaponAuthoring authoring, Entity weaponEntity)
            {
                AddComponent(weaponEntity, new AimTargetPosition
                {
                    Value = new float2(
                        authoring.transform.position.x + authoring.transform.up.x,
                        authoring.transform.position.y + authoring.transform.up.y)
                });
            }

            /// <summary>
            /// Seeds every aim value from the authoring transform, so the turret starts pointing
            /// where it was placed in the scene.
            /// </summary>
            private void AddTurretAiming(
                WeaponAuthoring authoring,
                WeaponDefinition definition,
                Entity weaponEntity,
                bool hasManualAim,
                bool hasAutomaticAim)
            {
                if (hasManualAim)
                    AddComponent<CopyOwnerAimTarget>(weaponEntity);
                float2 initialTarget = new float2(
                    authoring.transform.position.x + authoring.transform.up.x,
                    authoring.transform.position.y + authoring.transform.up.y);
                AddComponent(weaponEntity, new AimTargetPosition
                {
                    Value = initialTarget
                });
                if (hasAutomaticAim)
                {
                    // The replicated target starts equal to the local one, so both hold the same
                    // value before any update.
                    AddComponent(weaponEntity, new ReplicatedAimTarget
                    {
                        Value = initialTarget
                    });
                }
                // normalizesafe falls back to (0,1) when the up vector has no x/y length, as when
                // up points along z.
                AddComponent(weaponEntity, new AimDirection
                {
                    Value = math.normalizesafe(
                        new float2(authoring.transform.up.x, authoring.transform.up.y),
                        new float2(0f, 1f))
                });
                AddComponent(weaponEntity, new ReplicatedWeaponDirection
                {
                    Value = math.normalizesafe(
                        new float2(authoring.transform.up.x, authoring.transform.up.y),
                        new float2(0f, 1f))
                });
                // Uses the same clamp and conversion as WeaponBaseUpgradeStats, so 45 degrees
                // gives about 0.785 radians per second in both.
                AddComponent(weaponEntity, new RotationSpeed
                {
                    RadiansPerSecond = math.radians(math.max(0f, definition.TurnSpeedDegrees))
                });
                // Converts the local rotation component by component from a UnityEngine.Quaternion
                // into a Unity.Mathematics quaternion.
                AddComponent(weaponEntity, new WeaponRelativeRotation
                {
                    Value = new quaternion(
                        authoring.transform.localRotation.x,
                        authoring.transform.localRotation.y,
                        authoring.transform.localRotation.z,
                        authoring.transform.localRotation.w)
                });
            }

            /// <summary>
            /// Adds the automatic control stack: behaviour blob, targeting, prediction, timing and
            /// runtime state, plus a FireInput on the weapon itself.
            /// </summary>
            private void AddAutomaticControl(
                AiBehaviorDefinition behavior,
                WeaponDefinition definition,
                Entity weaponEntity,
                InteractionCategory sourceCategory)
            {
                // A failed check returns after logging, so the entity keeps whatever Bake already
                // added but gets none of the automatic-control components.
                if (!behavior.TryValidate(out string behaviorError))
                {
                    Debug.LogError(
                        $"Automatic weapon requires a valid behavior: {behaviorError}",
                        behavior);
                    return;
                }

                DependsOn(behavior);
                // AddBlobAsset registers the built blob with the baker, which deduplicates
                // identical blobs and manages their lifetime.
                BlobAssetReference<AiBehaviorBlob> behaviorBlob = AiBehaviorBlobBuilder.Build(behavior);
                AddBlobAsset(ref behaviorBlob, out _);

                // Priorities are copied in authored order into a fixed-capacity list so they can
                // live in an unmanaged component.
                var priorities = new FixedList32Bytes<InteractionCategory>();
                InteractionCategory[] authoredPriorities = behavior.CategoryPriorities;
                for (int index = 0; index < authoredPriorities.Length; index++)
                    priorities.Add(authoredPriorities[index]);

                // The initial range depends only on the fire effect; acquisition radius and
                // EffectiveWeaponRange both start equal to it.
                float effectiveRange = ResolveInitialEffectiveRange(definition);
                AddComponent<AutomaticWeaponControl>(weaponEntity);
                AddComponent(weaponEntity, new AiBehaviorReference
                {
                    Value = behaviorBlob
                });
                // The stored RetentionRangeMultiplier is clamped to at least 1, but
                // CalculateRetentionRange receives the raw value; AimToleranceDegrees is converted
                // without clamping.
                AddComponent(weaponEntity, new AiTargetingConfig
                {
                    EffectiveRange = effectiveRange,
                    AcquisitionRadius = effectiveRange,
                    RetentionRadius = WeaponEffectiveRange.CalculateRetentionRange(
                        effectiveRange,
                        behavior.RetentionRangeMultiplier),
                    MaximumTargetingRadius = AiCombatVisibilityMath.CalculateTargetingRadius(behavior.ViewSize),
                    RetentionRangeMultiplier = math.max(1f, behavior.RetentionRangeMultiplier),
                    SwitchAdvantage = behavior.SwitchAdvantage,
                    AimToleranceRadians = math.radians(behavior.AimToleranceDegrees),
                    CategoryPriorities = priorities
                });
                AddComponent(weaponEntity, new EffectiveWeaponRange { Value = effectiveRange });
                AddComponent(weaponEntity, new AiPredictionConfig { Factor = behavior.PredictionFactor });
                AddComponent(weaponEntity, new AiTimingConfig
                {
                    DecisionIntervalSeconds = behavior.DecisionIntervalSeconds,
                    MinimumLockSeconds = behavior.MinimumLockSeconds,
                    LostTargetGraceSeconds = behavior.LostTargetGraceSeconds
                });
                AddComponent(weaponEntity, new AiRuntimeTiming());
                // All tick fields start as NetworkTick.Invalid, so no state entry, target or
                // decision tick is set yet; the state index comes from the blob's initial state.
                AddComponent(weaponEntity, new AiRuntimeState
                {
                    StateIndex = behaviorBlob.Value.InitialStateIndex,
                    StateEnteredTick = NetworkTick.Invalid,
                    TargetAcquiredTick = NetworkTick.Invalid,
                    TargetLostTick = NetworkTick.Invalid,
                    NextDecisionTick = NetworkTick.Invalid
                });
                AddComponent(weaponEntity, new AiIntent());
                AddComponent(weaponEntity, new FireInput());
                AddComponent(weaponEntity, new InteractionCategoryId { Value = sourceCategory });
            }

            /// <summary>
            /// Picks the range formula by effect type: speed and lifetime for kinetic, maximum
            /// range for laser, and 0 for any other type.
            /// </summary>
            private static float ResolveInitialEffectiveRange(WeaponDefinition definition)
            {
                return definition.FireEffect switch
                {
                    KineticFireEffectDefinition kinetic => WeaponEffectiveRange.CalculateKineticRange(
                        kinetic.ProjectileSpeed,
                        kinetic.ProjectileLifetime),
                    ContinuousLaserEffectDefinition laser => WeaponEffectiveRange.CalculateLaserRange(
                        laser.MaximumRange),
                    _ => 0f
                };
            }

            /// <summary>
            /// Every value is clamped: intervals and lifetimes to at least 0.01 seconds, and speed,
            /// damage, collision radius and impulses to at least 0.
            /// </summary>
            private void BakeKinetic(Entity weaponEntity, KineticFireEffectDefinition effect)
            {
                // Referencing the prefab through GetEntity bakes the projectile prefab as an
                // entity that the weapon can point to.
                Entity projectilePrefab = GetEntity(effect.ProjectilePrefab, TransformUsageFlags.Dynamic);
                AddComponent<KineticWeaponTag>(weaponEntity);
                AddComponent(weaponEntity, new WeaponFireInterval
                {
                    Seconds = math.max(0.01f, effect.FireInterval)
                });
                AddComponent(weaponEntity, new WeaponCooldown { Remaining = 0f });
                AddComponent(weaponEntity, new WeaponImpulseConfig
                {
                    RecoilImpulse = math.max(0f, effect.RecoilImpulse),
                    ImpactImpulse = math.max(0f, effect.ImpactImpulse)
                });
                AddComponent(weaponEntity, new ProjectileLaunchSpeed
                {
                    Value = math.max(0f, effect.ProjectileSpeed)
                });
                AddComponent(weaponEntity, new ProjectileLifetimeConfig
                {
                    Seconds = math.max(0.01f, effect.ProjectileLifetime)
                });
                AddComponent(weaponEntity, new ProjectileDamageConfig
                {
                    Value = math.max(0f, effect.ProjectileDamage)
                });
                AddComponent(weaponEntity, new ProjectileCollisionRadiusConfig
                {
                    Value = math.max(0f, effect.ProjectileCollisionRadius)
                });
                AddComponent(weaponEntity, new ProjectilePrefab { Value = projectilePrefab });
                // Base stats repeat the clamped live values, so a FireInterval of 0 becomes 0.01
                // in both; collision radius and impulses are not part of them.
                AddComponent(weaponEntity, new KineticWeaponBaseStats
                {
                    FireInterval = math.max(0.01f, effect.FireInterval),
                    ProjectileSpeed = math.max(0f, effect.ProjectileSpeed),
                    ProjectileLifetime = math.max(0.01f, effect.ProjectileLifetime),
                    ProjectileDamage = math.max(0f, effect.ProjectileDamage)
                });
            }

            /// <summary>
            /// Builds the config once and derives the state and base stats from it, so all three
            /// share the same clamped values.
            /// </summary>
            private void BakeLaser(Entity weaponEntity, ContinuousLaserEffectDefinition effect)
            {
                // FalloffStartDistance is clamped into 0 up to the clamped maximum range, so a
                // range of 8 with falloff 12 bakes as 8; both multipliers are saturated to 0..1.
                var config = new ContinuousLaserConfig
                {
                    DamagePerSecond = math.max(0f, effect.DamagePerSecond),
                    MaximumRange = math.max(0.01f, effect.MaximumRange),
                    BeamRadius = math.max(0f, effect.BeamRadius),
                    DamageTickInterval = math.max(0.01f, effect.DamageTickInterval),
                    FalloffStartDistance = math.clamp(
                        effect.FalloffStartDistance,
                        0f,
                        math.max(0.01f, effect.MaximumRange)),
                    MinimumDamageMultiplier = math.saturate(effect.MinimumDamageMultiplier),
                    ContactRampDuration = math.max(0f, effect.ContactRampDuration),
                    InitialContactDamageMultiplier = math.saturate(effect.InitialContactDamageMultiplier)
                };
                AddComponent(weaponEntity, config);
                // The damage tick countdown starts at one full interval, for example 0.25 seconds
                // when the interval is 0.25.
                AddComponent(weaponEntity, new ContinuousLaserState
                {
                    TickRemaining = config.DamageTickInterval
                });
                // Base stats keep only damage, range, falloff start and ramp; beam radius, tick
                // interval and multipliers stay only in the config.
                AddComponent(weaponEntity, new ContinuousLaserBaseStats
                {
                    DamagePerSecond = config.DamagePerSecond,
                    MaximumRange = config.MaximumRange,
                    FalloffStartDistance = config.FalloffStartDistance,
                    ContactRampDuration = config.ContactRampDuration
                });
            }
        }
    }
}
