/*
 * Bakes a transformless entity that holds one player's session state, covering identity, name,
 * resources, statistics, telemetry, level, death events, ship, connection, spawn, credentials,
 * grace period, team and group, plus a PlayerUpgradeRank buffer. Apart from the two components
 * given explicit values, each component is added with its default value.
 */
using Unity.Entities;
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Запекает постоянную сущность игрока с буфером будущих рангов улучшений.
    /// </summary>
    public sealed class PlayerSessionAuthoring : MonoBehaviour
    {
        private sealed class PlayerSessionBaker : Baker<PlayerSessionAuthoring>
        {
            public override void Bake(PlayerSessionAuthoring authoring)
            {
                // No transform usage is requested, so the entity gets no transform components and
                // nothing here gives it a position.
                Entity entity = GetEntity(TransformUsageFlags.None);

                AddComponent<PlayerSessionId>(entity);
                AddComponent<PlayerName>(entity);
                AddComponent<ActorResources>(entity);
                AddComponent<PlayerSessionMatchStatistics>(entity);
                AddComponent<PlayerSessionResourceTelemetry>(entity);
                AddComponent<PlayerLevelState>(entity);
                AddComponent<PlayerDeathEventState>(entity);
                // The rank buffer is added with no elements.
                AddBuffer<PlayerUpgradeRank>(entity);
                // A baked session starts disconnected and with automatic fire control; other
                // components start zeroed.
                AddComponent(entity, new PlayerSessionState
                {
                    Value = PlayerSessionPresence.DisconnectedGrace
                });
                AddComponent(entity, new PlayerFireControlMode
                {
                    Value = FireControlMode.Automatic
                });
                AddComponent<PlayerSessionShip>(entity);
                AddComponent<PlayerSessionConnection>(entity);
                AddComponent<PlayerSessionSpawnState>(entity);
                AddComponent<PlayerCredentialState>(entity);
                AddComponent<PlayerSessionGracePeriod>(entity);
                AddComponent<TeamId>(entity);
                AddComponent<PlayerGroupKey>(entity);
            }
        }
    }
}
