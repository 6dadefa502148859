/*
 * Replicated Entity reference from a session to a ship ghost.
 */
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    public struct PlayerSessionShip : IComponentData
    {
        [GhostField]
        public Entity Value;
    }
}
