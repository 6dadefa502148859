/*
 * Declares byte-backed EdgeMarkerKind values and a component holding a ship entity, a session id
 * and a team byte.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace EVTATOR
{
    public enum EdgeMarkerKind : byte
    {
        OwnBase = 0,
        Friend = 1,
        EnemyBase = 2,
        OwnShip = 3,
    }

    public struct EdgeMarkerLocalState : IComponentData
    {
        public Entity Ship;
        public uint SessionId;
        public byte Team;
    }
}
