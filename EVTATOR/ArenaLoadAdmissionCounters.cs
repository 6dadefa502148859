using Unity.Entities;

namespace EVTATOR
{
    /// <summary>
    /// Server singleton counting admissions during a load test.
    /// </summary>
    public struct ArenaLoadAdmissionCounters : IComponentData
    {
        public int AcceptedSessions;
        public int ServerFullRejections;
        /// <summary>
        /// Server-full rejections of connections that already held some admission state.
        /// </summary>
        public int ServerFullPartialStateViolations;
    }
}
