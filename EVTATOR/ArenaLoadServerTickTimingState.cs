using Unity.Entities;

namespace EVTATOR
{
    /// <summary>
    /// Server singleton shared by the tick start and tick recorder systems.
    /// </summary>
    public struct ArenaLoadServerTickTimingState : IComponentData
    {
        /// <summary>
        /// Non-zero while the recorder measures ticks.
        /// </summary>
        public byte IsRecording;
        /// <summary>
        /// Stopwatch timestamp of the current tick's start; 0 when no tick has started.
        /// </summary>
        public long StartedTimestamp;
    }
}
