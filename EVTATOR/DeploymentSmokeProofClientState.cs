using Unity.Entities;

namespace EVTATOR
{
    /// <summary>
    /// Singleton of a load client started with -deploymentSmoke: which proof requests it has sent
    /// and the last result the server answered.
    /// </summary>
    public struct DeploymentSmokeProofClientState : IComponentData
    {
        public int ClientIndex;
        public byte BeginSent;
        public byte CompletionSent;
        public byte ResultFinal;
        public byte Succeeded;
        public DeploymentSmokeEvidence Evidence;
    }
}
