/*
 * Filters physics body pairs in server or local simulation, after pairs are created and before
 * contacts are generated, so a disabled pair produces no contacts. The system waits for the
 * InteractionRulesConfig singleton. It then schedules a body-pairs job that reads each entity's
 * category, team, suppression, terminal state and health through read-only lookups. The job asks
 * TeamInteractionPolicy whether the two categories may touch under their team relation.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Physics;
using Unity.Physics.Systems;
namespace EVTATOR
{
    [UpdateInGroup(typeof(PhysicsSimulationGroup))]
    [UpdateAfter(typeof(PhysicsCreateBodyPairsGroup))]
    [UpdateBefore(typeof(PhysicsCreateContactsGroup))]
    [WorldSystemFilter(WorldSystemFilterFlags.LocalSimulation | WorldSystemFilterFlags.ServerSimulation)]
    [BurstCompile]
    public partial struct GameplayPhysicsContactFilterSystem : ISystem
    {
        /// <summary>
        /// Without the rules singleton the system does not update, so no pairs are filtered.
        /// </summary>
        public void OnCreate(ref SystemState state) => state.RequireForUpdate<InteractionRulesConfig>();

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            RefRW<PhysicsWorldSingleton> world =
                SystemAPI.GetSingletonRW<PhysicsWorldSingleton>();
            state.Dependency = new FilterJob
            {
                Rules = SystemAPI.GetSingleton<InteractionRulesConfig>(),
                Categories = SystemAPI.GetComponentLookup<InteractionCategoryId>(true),
                Teams = SystemAPI.GetComponentLookup<TeamId>(true),
                Suppressed = SystemAPI.GetComponentLookup<GameplaySuppressed>(true),
                Terminal = SystemAPI.GetComponentLookup<ShipTerminalState>(true),
                Healths = SystemAPI.GetComponentLookup<Health>(true)
            }.Schedule(SystemAPI.GetSingletonRW<SimulationSingleton>().ValueRW,
                ref world.ValueRW.PhysicsWorld, state.Dependency);
        }
        [BurstCompile] internal struct FilterJob : IBodyPairsJob
        {
            public InteractionRulesConfig Rules;
            [ReadOnly] public ComponentLookup<InteractionCategoryId> Categories;
            [ReadOnly] public ComponentLookup<TeamId> Teams;
            [ReadOnly] public ComponentLookup<GameplaySuppressed> Suppressed;
            [ReadOnly] public ComponentLookup<ShipTerminalState> Terminal;
            [ReadOnly] public ComponentLookup<Health> Healths;
            public void Execute(ref ModifiableBodyPair pair)
            {
                Entity a = pair.EntityA, b = pair.EntityB;
                // Bodies without an interaction category, and any entity judged unavailable, have
                // their pair disabled before team rules are consulted.
                if (!Categories.HasComponent(a) || !Categories.HasComponent(b) || Unavailable(a) ||
                    Unavailable(b))
                {
                    pair.Disable();
                    return;
                }
                // An entity with no TeamId is treated as team 0 when resolving the relation.
                byte teamA = Teams.TryGetComponent(a, out TeamId at) ? at.Value : (byte)0;
                byte teamB = Teams.TryGetComponent(b, out TeamId bt) ? bt.Value : (byte)0;
                if (!TeamInteractionPolicy.CanContact(Rules, Categories[a].Value,
                    Categories[b].Value, TeamInteractionPolicy.ResolveRelation(teamA, teamB))) pair.Disable();
            }
            /// <summary>
            /// An entity whose ShipTerminalState is present and enabled is never unavailable, even
            /// at zero health or while suppressed. Otherwise it is unavailable when
            /// GameplaySuppressed is enabled or Health.Current is 0 or below; for example, health
            /// -3 disables every pair involving it.
            /// </summary>
            private bool Unavailable(Entity entity) => Terminal.HasComponent(entity) &&
                Terminal.IsComponentEnabled(entity)
                ? false
                : (Suppressed.HasComponent(entity) && Suppressed.IsComponentEnabled(entity)) ||
                    (Healths.TryGetComponent(entity, out Health health) && health.Current <= 0f);
        }
    }
}
