using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;

namespace EVTATOR
{
    /*
     * EN:
     * Fills AI runtime timing ticks from seconds after both the runtime tick
     * config and the ship-owned AI timing config are available.
     *
     * Placed before AiWeaponDecisionSystem in SimulationSystemGroup so the AI
     * decision system reads fully initialized timing data on its first server tick.
     *
     * RU:
     * Переводит секундные параметры AI в тики после появления runtime-конфига
     * и ship-owned AI-конфига.
     *
     * Размещается перед AiWeaponDecisionSystem в SimulationSystemGroup, чтобы
     * система принятия решений AI на первом server tick читала полностью
     * инициализированные таймеры.
     */
    [BurstCompile]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateBefore(typeof(AiWeaponDecisionSystem))]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    public partial struct AiWeaponTimingInitializationSystem : ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // The system stays idle until the tick config singleton and at least one
            // automatic-weapon entity both exist, so GetSingleton below always has a config to
            // read.
            state.RequireForUpdate<AiRuntimeTickConfig>();
            state.RequireForUpdate<AutomaticWeaponControl>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            uint tickRate =
                SystemAPI.GetSingleton<AiRuntimeTickConfig>().SimulationTickRate;

            foreach (var (config, timing) in
                SystemAPI.Query<
                    RefRO<AiTimingConfig>,
                    RefRW<AiRuntimeTiming>>()
                    .WithAll<AutomaticWeaponControl>())
            {
                // A zero interval marks timing that has not been converted yet. Converted entries
                // are skipped, so later config edits are not applied.
                if (timing.ValueRO.DecisionIntervalTicks != 0)
                    continue;

                // Clamped to at least one tick so the marker never stays zero. Otherwise the entry
                // would reconvert every frame and decide every tick.
                timing.ValueRW.DecisionIntervalTicks =
                    math.max(
                        1u,
                        AiTickMath.SecondsToTicks(
                            config.ValueRO.DecisionIntervalSeconds,
                            tickRate));

                timing.ValueRW.MinimumLockTicks =
                    AiTickMath.SecondsToTicks(
                        config.ValueRO.MinimumLockSeconds,
                        tickRate);

                timing.ValueRW.LostTargetGraceTicks =
                    AiTickMath.SecondsToTicks(
                        config.ValueRO.LostTargetGraceSeconds,
                        tickRate);
            }
        }
    }
}
