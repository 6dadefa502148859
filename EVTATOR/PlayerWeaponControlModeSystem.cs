/*
 * Each update, decides for every player-controllable weapon whether it runs under manual control,
 * automatic control, or neither. The choice rests on whether the owning ship belongs to an active,
 * connected, unsuppressed player session whose recorded ship is that same ship. The system then
 * sets the two control enable bits and points WeaponInputSource at the weapon or the ship. It also
 * adjusts FireInput and clears AI targeting and intent state on the frame automatic control ends.
 * It is ordered before the aim-target, AI timing and AI fire-gate systems, so they see the new
 * mode in the same frame.
 */
using EVTATOR;
using Unity.Burst;
using Unity.Entities;

namespace EVTATOR
{
    [BurstCompile]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation, WorldSystemFilterFlags.LocalSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateBefore(typeof(WeaponAimTargetSystem))]
    [UpdateBefore(typeof(AiWeaponTimingInitializationSystem))]
    [UpdateBefore(typeof(AiWeaponFireGateSystem))]
    public partial struct PlayerWeaponControlModeSystem : ISystem
    {
        /// <summary>
        /// Lookups are fetched fresh on every update. Only the control enable bits, FireInput,
        /// AiRuntimeState and AiIntent are opened writable; all others are read-only.
        /// </summary>
        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            ComponentLookup<ActorOwner> actorOwnerLookup = SystemAPI.GetComponentLookup<ActorOwner>(true);
            ComponentLookup<AiShipTag> aiShipTagLookup = SystemAPI.GetComponentLookup<AiShipTag>(true);
            ComponentLookup<PlayerSessionState> playerSessionStateLookup = SystemAPI.GetComponentLookup<PlayerSessionState>(true);
            ComponentLookup<PlayerSessionConnection> playerSessionConnectionLookup = SystemAPI.GetComponentLookup<PlayerSessionConnection>(true);
            ComponentLookup<PlayerSessionShip> playerSessionShipLookup = SystemAPI.GetComponentLookup<PlayerSessionShip>(true);
            ComponentLookup<PlayerFireControlMode> playerFireControlModeLookup = SystemAPI.GetComponentLookup<PlayerFireControlMode>(true);
            ComponentLookup<Unity.NetCode.NetworkId> networkIdLookup = SystemAPI.GetComponentLookup<Unity.NetCode.NetworkId>(true);
            ComponentLookup<ManualWeaponControl> manualWeaponControlLookup = SystemAPI.GetComponentLookup<ManualWeaponControl>(false);
            ComponentLookup<AutomaticWeaponControl> automaticWeaponControlLookup = SystemAPI.GetComponentLookup<AutomaticWeaponControl>(false);
            ComponentLookup<FireInput> fireInputLookup = SystemAPI.GetComponentLookup<FireInput>(false);
            ComponentLookup<AiTargetingConfig> aiTargetingConfigLookup = SystemAPI.GetComponentLookup<AiTargetingConfig>(true);
            ComponentLookup<FollowOwnerRotation> followOwnerRotationLookup = SystemAPI.GetComponentLookup<FollowOwnerRotation>(true);
            ComponentLookup<AiRuntimeState> aiRuntimeStateLookup = SystemAPI.GetComponentLookup<AiRuntimeState>(false);
            ComponentLookup<AiIntent> aiIntentLookup = SystemAPI.GetComponentLookup<AiIntent>(false);
            ComponentLookup<GameplaySuppressed> gameplaySuppressedLookup = SystemAPI.GetComponentLookup<GameplaySuppressed>(true);

            // Every matched weapon is assumed to carry ManualWeaponControl and
            // AutomaticWeaponControl as enableable components. Their enable bits are read and set
            // below without a HasComponent check.
            foreach ((RefRO<WeaponOwner> weaponOwner, RefRW<WeaponInputSource> inputSource, Entity weaponEntity) in SystemAPI
                         .Query<RefRO<WeaponOwner>, RefRW<WeaponInputSource>>()
                         .WithAll<PlayerWeaponControl>()
                         .WithEntityAccess())
            {
                // Weapons on AI ships are skipped entirely, so this system leaves their control
                // bits, input source and fire input as they are.
                if (aiShipTagLookup.HasComponent(weaponOwner.ValueRO.Value))
                {
                    continue;
                }

                // Initialised because the && chain below may short-circuit before the out argument
                // assigns it. C# needs it definitely assigned for the read of fireMode.Value
                // further down.
                PlayerFireControlMode fireMode = default;
                // A suppressed ship is treated as having no usable player
                // link, so its manual weapons do not arm and its automatic
                // weapons do not switch over.
                bool hasUsablePlayerLink =
                    actorOwnerLookup.TryGetComponent(weaponOwner.ValueRO.Value, out ActorOwner shipActorOwner)
                    && shipActorOwner.Value != Entity.Null
                    && playerSessionStateLookup.TryGetComponent(shipActorOwner.Value, out PlayerSessionState playerSessionState)
                    && playerSessionState.Value == PlayerSessionPresence.Active
                    && !EVTATOR.GameplaySuppressionUtility.IsSuppressed(weaponOwner.ValueRO.Value, ref gameplaySuppressedLookup)
                    // The human may only drive a ship that is recorded as
                    // THIS actor's body. A dormant ship keeps its ActorOwner
                    // but no session references it, so it must not coast on
                    // the stale ownership link.
                    && playerSessionShipLookup.TryGetComponent(shipActorOwner.Value, out PlayerSessionShip playerSessionShip)
                    && playerSessionShip.Value == weaponOwner.ValueRO.Value
                    && playerSessionConnectionLookup.TryGetComponent(shipActorOwner.Value, out PlayerSessionConnection connection)
                    && connection.Value != Entity.Null
                    && networkIdLookup.HasComponent(connection.Value)
                    && playerFireControlModeLookup.TryGetComponent(shipActorOwner.Value, out fireMode);

                // With a usable link, exactly one of the two flags is true. A mode of Automatic
                // gives automatic, and any other mode gives manual. Without a link both are false,
                // and the weapon ends up with neither control enabled.
                bool useAutomaticControl = hasUsablePlayerLink && fireMode.Value == FireControlMode.Automatic;
                bool useManualControl = hasUsablePlayerLink && !useAutomaticControl;
                // Read before the enable bit is overwritten below, so it holds the previous state
                // needed for the transition check further down.
                bool wasAutomaticControl = automaticWeaponControlLookup.IsComponentEnabled(weaponEntity);

                manualWeaponControlLookup.SetComponentEnabled(weaponEntity, useManualControl);
                automaticWeaponControlLookup.SetComponentEnabled(weaponEntity, useAutomaticControl);
                // Under automatic control the weapon reads input from itself. In every other case,
                // including no player link, it reads from the owning ship.
                inputSource.ValueRW.Value = useAutomaticControl ? weaponEntity : weaponOwner.ValueRO.Value;

                // Weapons without FireInput skip both firing adjustments.
                if (fireInputLookup.TryGetComponent(weaponEntity, out FireInput fireInput))
                {
                    if (!useAutomaticControl)
                    {
                        // Any weapon not under automatic control has its firing flag cleared here
                        // on every update.
                        fireInput.IsFiring = false;
                        fireInputLookup[weaponEntity] = fireInput;
                    }
                    else if (followOwnerRotationLookup.HasComponent(weaponEntity) || !aiTargetingConfigLookup.HasComponent(weaponEntity))
                    {
                        // Automatic weapons that follow the owner's rotation, or lack an
                        // AiTargetingConfig, are forced to fire continuously. Automatic weapons
                        // with a targeting config and no FollowOwnerRotation keep their current
                        // IsFiring value.
                        fireInput.IsFiring = true;
                        fireInputLookup[weaponEntity] = fireInput;
                    }
                }

                // True only on the update where automatic control switches off. That happens on a
                // mode change to manual or on loss of the player link.
                if (wasAutomaticControl && !useAutomaticControl)
                {
                    // Automatic control has ended for this weapon. Drop all AI
                    // target, decision, and intent state so stale AI state does
                    // not carry over.
                    if (aiRuntimeStateLookup.TryGetComponent(weaponEntity, out AiRuntimeState aiState))
                    {
                        // The target and its acquired, lost and next-decision ticks are all reset,
                        // so the next automatic session starts with no target and no pending
                        // decision.
                        aiState.Target = Entity.Null;
                        aiState.TargetAcquiredTick = Unity.NetCode.NetworkTick.Invalid;
                        aiState.TargetLostTick = Unity.NetCode.NetworkTick.Invalid;
                        aiState.NextDecisionTick = Unity.NetCode.NetworkTick.Invalid;
                        aiState.TargetWasUsable = 0;
                        aiRuntimeStateLookup[weaponEntity] = aiState;
                    }

                    if (aiIntentLookup.HasComponent(weaponEntity))
                    {
                        // Resets the intent to its default value rather than removing the
                        // component.
                        aiIntentLookup[weaponEntity] = default;
                    }
                }
            }
        }
    }
}
