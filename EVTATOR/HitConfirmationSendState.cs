using Unity.Entities;

namespace EVTATOR
{
    /// <summary>
    /// Rate limit of hit confirmations sent to one connection.
    /// </summary>
    public struct HitConfirmationSendState : IComponentData
    {
        /// <summary>
        /// Elapsed world time before which no further confirmation is sent.
        /// </summary>
        public double NextAllowedTime;
    }
}
