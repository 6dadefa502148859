using Unity.Entities;
using Unity.Mathematics;

namespace EVTATOR
{
    /// <summary>
    /// Deployment smoke proof of one connection: the baseline captured at begin and the evidence
    /// gathered since.
    /// </summary>
    public struct DeploymentSmokeProofState : IComponentData
    {
        public int ClientIndex;
        public Entity Session;
        public Entity Ship;
        public float3 InitialPosition;
        public int InitialResources;
        public DeploymentSmokeEvidence Evidence;
        public byte CompletionRequested;
        public byte FinalSent;
    }
}
