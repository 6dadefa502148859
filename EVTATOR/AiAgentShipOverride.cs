using Unity.Entities;

namespace EVTATOR
{
    /// <summary>
    /// Marks an AI agent whose ship was chosen by a server command, so automatic progression leaves it alone.
    /// </summary>
    public struct AiAgentShipOverride : IComponentData
    {
    }
}
