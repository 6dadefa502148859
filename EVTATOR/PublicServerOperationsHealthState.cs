using Unity.Collections;
using Unity.Entities;

namespace EVTATOR
{
    /// <summary>
    /// Server singleton with the operations health that admission and security logging read.
    /// </summary>
    public struct PublicServerOperationsHealthState : IComponentData
    {
        /// <summary>
        /// 1 while the server is degraded; new admissions are then refused.
        /// </summary>
        public byte IsDegraded;
        /// <summary>
        /// The server instance id in GUID "N" form, as logged with security results.
        /// </summary>
        public FixedString64Bytes ServerInstanceId;
    }
}
