/*
 * Stamps a stopwatch time first thing in the server's predicted simulation group and stores it in
 * the shared ArenaLoadServerTickTimingState singleton, so a later step in the same tick can
 * subtract it. It idles until that singleton exists and while IsRecording is zero.
 */
using System.Diagnostics;
using Unity.Entities;
using Unity.NetCode;
using UnityEngine.Scripting;

namespace EVTATOR
{
    /// <summary>
    /// Stamps the start of each predicted simulation tick while the load test records ticks.
    /// </summary>
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(PredictedSimulationSystemGroup), OrderFirst = true)]
    public partial class ArenaLoadServerTickStartSystem : SystemBase
    {
        private EntityQuery timingQuery;

        [Preserve]
        protected override void OnCreate()
        {
            timingQuery = GetEntityQuery(
                ComponentType.ReadWrite<ArenaLoadServerTickTimingState>());
            // Keeps OnUpdate from running before the timing singleton exists, so GetSingleton
            // below has an entity to read.
            RequireForUpdate(timingQuery);
        }

        [Preserve]
        protected override void OnUpdate()
        {
            ArenaLoadServerTickTimingState timingState = timingQuery.GetSingleton<ArenaLoadServerTickTimingState>();
            if (timingState.IsRecording == 0)
                return;
            timingState.StartedTimestamp = Stopwatch.GetTimestamp();
            // The singleton was read by value, so the local change is lost unless written back.
            timingQuery.SetSingleton(timingState);
        }
    }
}
