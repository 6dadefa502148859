/*
 * Applies queued damage events to entity health on the server simulation, then records who dealt
 * the damage, with which definition, team and resource-yield multiplier on targets that carry the
 * matching last-damage components. Hit events are processed afterwards and stamp each target's
 * last hit position and shot identity from the projectile's state. Both event streams are read
 * from singleton buffers. Only the damage buffer is cleared at the end, so each damage event is
 * applied exactly once per update in which it is present.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;

namespace EVTATOR
{
    [BurstCompile]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    public partial struct HealthSystem : ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // The system does not update until an entity with this tag exists, which keeps the
            // singleton buffer reads in OnUpdate from running when no event stream is present.
            state.RequireForUpdate<CombatEventStreamTag>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            DynamicBuffer<DamageEvent> damageEvents = SystemAPI.GetSingletonBuffer<DamageEvent>();
            DynamicBuffer<HitEvent> hitEvents = SystemAPI.GetSingletonBuffer<HitEvent>();
            // Lookups created with false are written in the loops below; those created with true
            // are only read.
            ComponentLookup<Health> healthLookup = SystemAPI.GetComponentLookup<Health>(false);
            ComponentLookup<LastDamageSourceOwner> lastDamageSourceOwnerLookup = SystemAPI.GetComponentLookup<LastDamageSourceOwner>(false);
            ComponentLookup<ProjectileSourceOwner> projectileSourceOwnerLookup = SystemAPI.GetComponentLookup<ProjectileSourceOwner>(true);
            ComponentLookup<ActorOwner> actorOwnerLookup = SystemAPI.GetComponentLookup<ActorOwner>(true);
            ComponentLookup<WeaponOwner> weaponOwnerLookup = SystemAPI.GetComponentLookup<WeaponOwner>(true);
            ComponentLookup<TeamId> teamIdLookup = SystemAPI.GetComponentLookup<TeamId>(true);
            ComponentLookup<GameplayDefinitionId> gameplayDefinitionIdLookup = SystemAPI.GetComponentLookup<GameplayDefinitionId>(true);
            ComponentLookup<LastDamageWeaponDefinitionId> lastDamageWeaponDefinitionIdLookup = SystemAPI.GetComponentLookup<LastDamageWeaponDefinitionId>(false);
            ComponentLookup<LastDamageHitPosition> lastDamageHitPositionLookup = SystemAPI.GetComponentLookup<LastDamageHitPosition>(false);
            ComponentLookup<ManualProjectileState> manualProjectileStateLookup = SystemAPI.GetComponentLookup<ManualProjectileState>(true);
            ComponentLookup<LastDamageTeamId> lastDamageTeamIdLookup = SystemAPI.GetComponentLookup<LastDamageTeamId>(false);
            ComponentLookup<ResourceYieldMultiplier> resourceYieldMultiplierLookup = SystemAPI.GetComponentLookup<ResourceYieldMultiplier>(true);
            ComponentLookup<LastDamageResourceYieldMultiplier> lastDamageResourceYieldMultiplierLookup = SystemAPI.GetComponentLookup<LastDamageResourceYieldMultiplier>(false);
            ComponentLookup<GameplaySuppressed> gameplaySuppressedLookup = SystemAPI.GetComponentLookup<GameplaySuppressed>(true);
            // Events are applied in buffer order. Several events on one target stack, and each
            // overwrites that target's last-damage records until one brings its health to zero.
            for (int i = 0; i < damageEvents.Length; i++)
            {
                DamageEvent damageEvent = damageEvents[i];
                // Suppressed targets, targets without Health and targets already at zero health are
                // skipped entirely, so none of their last-damage records are touched: the kill stays
                // with the event that destroyed the target.
                if (GameplaySuppressionUtility.IsSuppressed(damageEvent.Target, ref gameplaySuppressedLookup) || !healthLookup.TryGetRefRW(damageEvent.Target, out RefRW<Health> health) || health.ValueRO.Current <= 0f)
                {
                    continue;
                }

                // Maximum is forced non-negative before it serves as the clamp's upper bound.
                health.ValueRW.Maximum = math.max(0f, health.ValueRO.Maximum);
                // Negative damage counts as zero, so an event can never heal. With Current 50,
                // Maximum 100 and damage 30, the result is 20. With damage 80, the raw value is
                // -30 and the clamp gives 0.
                health.ValueRW.Current = math.clamp(health.ValueRO.Current - math.max(0f, damageEvent.Value), 0f, health.ValueRO.Maximum);
                // The owner is resolved by the first rule that matches. A projectile's source
                // owner comes first, then the source's actor owner, then the actor owner of the
                // source's weapon owner. If none match, the source entity itself is recorded.
                if (lastDamageSourceOwnerLookup.HasComponent(damageEvent.Target))
                {
                    Entity sourceOwner = damageEvent.Source;
                    if (projectileSourceOwnerLookup.HasComponent(damageEvent.Source))
                    {
                        sourceOwner = projectileSourceOwnerLookup[damageEvent.Source].Value;
                    }
                    else if (actorOwnerLookup.HasComponent(damageEvent.Source))
                    {
                        sourceOwner = actorOwnerLookup[damageEvent.Source].Value;
                    }
                    else if (weaponOwnerLookup.TryGetComponent(damageEvent.Source, out WeaponOwner sourceWeaponOwner) && actorOwnerLookup.TryGetComponent(sourceWeaponOwner.Value, out ActorOwner sourceActorOwner))
                    {
                        sourceOwner = sourceActorOwner.Value;
                    }

                    lastDamageSourceOwnerLookup[damageEvent.Target] = new LastDamageSourceOwner
                    {
                        Value = sourceOwner
                    };
                }

                // The source's GameplayDefinitionId is stored, or the default value when the
                // source has none.
                if (lastDamageWeaponDefinitionIdLookup.HasComponent(damageEvent.Target))
                {
                    Entity weaponEntity = damageEvent.Target;
                    GameplayDefinitionId weaponDefinitionId;
                    lastDamageWeaponDefinitionIdLookup[weaponEntity] = new LastDamageWeaponDefinitionId
                    {
                        Value = gameplayDefinitionIdLookup.TryGetComponent(damageEvent.Source, out weaponDefinitionId) ? weaponDefinitionId.Value : default
                    };
                }

                // The team is the source's own TeamId when it has one, otherwise the team of its
                // weapon owner. If neither is found, the default TeamId value is stored.
                if (lastDamageTeamIdLookup.HasComponent(damageEvent.Target))
                {
                    TeamId lastDamageTeam = default;
                    if (!teamIdLookup.TryGetComponent(damageEvent.Source, out lastDamageTeam)
                        && weaponOwnerLookup.TryGetComponent(damageEvent.Source, out WeaponOwner weaponOwner))
                    {
                        teamIdLookup.TryGetComponent(weaponOwner.Value, out lastDamageTeam);
                    }

                    lastDamageTeamIdLookup[damageEvent.Target] = new LastDamageTeamId
                    {
                        Value = lastDamageTeam.Value
                    };
                }

                // Multipliers below 1 are raised to 1, and a source without one yields 1. For
                // example, 0.5 becomes 1 and 2.5 stays 2.5.
                if (lastDamageResourceYieldMultiplierLookup.HasComponent(damageEvent.Target))
                {
                    lastDamageResourceYieldMultiplierLookup[damageEvent.Target] = new LastDamageResourceYieldMultiplier
                    {
                        Value = resourceYieldMultiplierLookup.TryGetComponent(damageEvent.Source, out ResourceYieldMultiplier resourceYieldMultiplier)
                            ? math.max(1f, resourceYieldMultiplier.Value)
                            : 1f
                    };
                }
            }

            // Hit positions are recorded regardless of suppression or remaining health. Only the
            // target's component decides this, and a later event for the same target overwrites an
            // earlier one.
            for (int i = 0; i < hitEvents.Length; i++)
            {
                HitEvent hitEvent = hitEvents[i];
                if (!lastDamageHitPositionLookup.HasComponent(hitEvent.Target))
                {
                    continue;
                }

                // When the projectile has no ManualProjectileState, projectileState keeps its
                // default, so the shot fields are written as defaults.
                manualProjectileStateLookup.TryGetComponent(hitEvent.Projectile, out ManualProjectileState projectileState);
                lastDamageHitPositionLookup[hitEvent.Target] = new LastDamageHitPosition
                {
                    Value = hitEvent.Position,
                    ShotNetworkId = projectileState.NetworkId,
                    ShotMountIndex = projectileState.MountIndex,
                    ShotSequence = projectileState.Sequence
                };
            }
            // Clearing prevents the same damage from being reapplied on the next update. The hit
            // event buffer is left untouched here.
            damageEvents.Clear();
        }
    }
}
