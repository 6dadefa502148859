/*
 * Two unreplicated Entity links, held in separate component types.
 */
using Unity.Entities;

namespace EVTATOR
{
    public struct PlayerSessionBinding : IComponentData
    {
        public Entity Value;
    }

    public struct PlayerSessionConnection : IComponentData
    {
        public Entity Value;
    }
}
