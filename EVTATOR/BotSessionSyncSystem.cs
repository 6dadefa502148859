/*
 * Copies each bot's ship, presence, resource count and, when both sides carry it, level state from
 * the bot entity onto the session entity its BotSessionLink names. It runs on the server after
 * AiAgentPopulationSystem and before PlayerResourceRewardSystem, and only while an
 * AiShipAgentConfig exists.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;

namespace EVTATOR
{
    /*
     * EN: Mirrors server-owned bot ship presence onto its AI-owned player session; destruction is published on the next loop.
     *RU: Зеркалит серверное присутствие бота в её player-сессии; уничтожение публикуется в следующем цикле.
     */

    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(AiAgentPopulationSystem))]
    [UpdateBefore(typeof(PlayerResourceRewardSystem))]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    public partial struct BotSessionSyncSystem : ISystem
    {
        public void OnCreate(ref SystemState state) { state.RequireForUpdate<AiShipAgentConfig>(); }

        public void OnUpdate(ref SystemState state)
        {
            var entityManager = state.EntityManager;
            var botQuery = SystemAPI.QueryBuilder().WithAll<AiAgent, BotSessionLink, ActorResources, TeamId>().Build();
            // Bots are snapshotted into a temporary array, released by the using declaration, and
            // read through EntityManager one by one.
            using var bots = botQuery.ToEntityArray(Allocator.Temp);
            for (int i = 0; i < bots.Length; i++)
            {
                var bot = bots[i]; var session = entityManager.GetComponentData<BotSessionLink>(bot).Session;
                // Links to a null or destroyed session are skipped rather than written to.
                if (session == Entity.Null || !entityManager.Exists(session)) continue;
                var agent = entityManager.GetComponentData<AiAgent>(bot);
                // A pending respawn or a missing ship both yield Respawning; only RespawnPending
                // other than 1 with a live ship yields Active.
                var presence = (agent.RespawnPending == 1 || agent.Ship == Entity.Null) ? PlayerSessionPresence.Respawning : PlayerSessionPresence.Active;
                entityManager.SetComponentData(session, new PlayerSessionShip { Value = agent.Ship });
                entityManager.SetComponentData(session, new PlayerSessionState { Value = presence });
                int resources = entityManager.GetComponentData<ActorResources>(bot).Value;
                // A negative balance such as -5 reaches the session as 0; the bot keeps its own
                // value.
                entityManager.SetComponentData(session, new ActorResources { Value = math.max(0, resources) });
                // Level state is copied only when both entities have it.
                if (entityManager.HasComponent<PlayerLevelState>(bot) && entityManager.HasComponent<PlayerLevelState>(session))
                    entityManager.SetComponentData(session, entityManager.GetComponentData<PlayerLevelState>(bot));
            }
        }
    }
}
