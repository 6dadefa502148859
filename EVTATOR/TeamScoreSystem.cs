using Unity.Burst;
using Unity.Entities;
using Unity.NetCode;

// Recomputes aggregate team scores from actor resources.
namespace EVTATOR
{
    [BurstCompile]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(PlayerResourceRewardSystem))]
    public partial struct TeamScoreSystem : ISystem
    {
        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            // Totals are rebuilt from zero every tick, so a team's score is never carried over
            // from earlier ticks.
            long t1=0,t2=0,t3=0,t4=0;
            // Actors whose team id is not 1 to 4 count toward no team; a bot counts once, through its agent
            // and not again through the session that mirrors its resources.
            foreach(var (team,resources) in SystemAPI.Query<RefRO<TeamId>,RefRO<ActorResources>>().WithNone<BotSessionTag>()) { switch(team.ValueRO.Value){case 1:t1+=resources.ValueRO.Value;break;case 2:t2+=resources.ValueRO.Value;break;case 3:t3+=resources.ValueRO.Value;break;case 4:t4+=resources.ValueRO.Value;break;}}
            // Only BaseTag entities receive a total, and a base whose team id is not 1 to 4 is set
            // to 0.
            foreach(var (team,score) in SystemAPI.Query<RefRO<TeamId>,RefRW<TeamScore>>().WithAll<BaseTag>())
                score.ValueRW.Value=team.ValueRO.Value==1?t1:team.ValueRO.Value==2?t2:team.ValueRO.Value==3?t3:team.ValueRO.Value==4?t4:0;
        }
    }
}
