using Unity.Entities;

namespace EVTATOR
{
    /// <summary>
    /// Which smoke proof requests a connection has already used; each may come once.
    /// </summary>
    public struct DeploymentSmokeProofLifecycle : IComponentData
    {
        public byte BeginReceived;
        public byte CompletionReceived;
    }
}
