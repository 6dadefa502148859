/*
 * Copies each unsuppressed ship's networked player input into its movement, aim and fire
 * components on the server. It runs after command buffers are copied into input and before
 * ManualKineticFireSystem. Ships without a connected owning client get zero movement and no
 * firing. Fire input counts only in Manual fire-control mode, which is assumed when the owner has
 * no PlayerFireControlMode. A toggle event flips the owner's mode, but only for an active session
 * whose session ship is this ship.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;

namespace EVTATOR
{
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(PredictedSimulationSystemGroup))]
    [UpdateAfter(typeof(CopyCommandBufferToInputSystemGroup))]
    [UpdateBefore(typeof(ManualKineticFireSystem))]
    public partial struct ServerPlayerInputApplySystem : ISystem
    {
        public void OnUpdate(ref SystemState state)
        {
            var actorOwnerLookup = SystemAPI.GetComponentLookup<ActorOwner>(true);
            var connectionLookup = SystemAPI.GetComponentLookup<PlayerSessionConnection>(true);
            var networkIdLookup = SystemAPI.GetComponentLookup<NetworkId>(true);
            var sessionStateLookup = SystemAPI.GetComponentLookup<PlayerSessionState>(true);
            var sessionShipLookup = SystemAPI.GetComponentLookup<PlayerSessionShip>(true);
            // Writable, unlike the other lookups, because a toggle stores the owner's new mode
            // here.
            var fireControlLookup = SystemAPI.GetComponentLookup<PlayerFireControlMode>();
            foreach (var (input,
                movementInput,
                aimInput,
                replicatedAim,
                fireInput,
                entity) in SystemAPI.Query<
                RefRO<NetworkPlayerInput>,
                RefRW<ShipMovementInput>,
                RefRW<AimTargetPosition>,
                RefRW<ReplicatedAimTarget>,
                RefRW<FireInput>>()
                .WithAll<ShipTag>()
                .WithNone<GameplaySuppressed>()
                .WithEntityAccess())
            {
                // The chain is ship to owner to connection to NetworkId, and a break at any link
                // means no client controls the ship.
                if (!actorOwnerLookup.TryGetComponent(entity, out var actorOwner)
                    || actorOwner.Value == Entity.Null
                    || !connectionLookup.TryGetComponent(actorOwner.Value, out var connection)
                    || connection.Value == Entity.Null
                    || !networkIdLookup.HasComponent(connection.Value))
                {
                    // Clearing keeps a ship with no controlling client from moving or firing on
                    // stale input; aim is left as it was.
                    movementInput.ValueRW.Value = float2.zero;
                    fireInput.ValueRW.IsFiring = false;
                    continue;
                }

                movementInput.ValueRW.Value = input.ValueRO.Move;
                aimInput.ValueRW.Value = input.ValueRO.AimWorldPosition;
                replicatedAim.ValueRW.Value = input.ValueRO.AimWorldPosition;

                FireControlMode mode = fireControlLookup.TryGetComponent(actorOwner.Value, out var modeComponent)
                    ? modeComponent.Value
                    : FireControlMode.Manual;
                // In Automatic mode this is false even while Fire is held.
                fireInput.ValueRW.IsFiring = mode == FireControlMode.Manual && input.ValueRO.Fire;

                // The session-ship check keeps a ship that is no longer the owner's current ship
                // from toggling the owner's mode.
                if (input.ValueRO.ToggleFireControlMode.IsSet
                    && sessionStateLookup.TryGetComponent(actorOwner.Value, out var sessionState)
                    && sessionState.Value == PlayerSessionPresence.Active
                    && sessionShipLookup.TryGetComponent(actorOwner.Value, out var sessionShip)
                    && sessionShip.Value == entity
                    && fireControlLookup.HasComponent(actorOwner.Value))
                {
                    mode = mode == FireControlMode.Manual ? FireControlMode.Automatic : FireControlMode.Manual;
                    fireControlLookup[actorOwner.Value] = new PlayerFireControlMode { Value = mode };
                    // Recomputing applies the new mode in this same tick: Manual with Fire held
                    // toggles to Automatic, so IsFiring drops to false.
                    fireInput.ValueRW.IsFiring = mode == FireControlMode.Manual && input.ValueRO.Fire;
                }
            }
        }
    }
}
