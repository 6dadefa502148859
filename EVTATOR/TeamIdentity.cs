/*
 * Team relation kinds, plus replicated components for team id, score and marker radius offset.
 */
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    /// <summary>
    /// The byte underlying type keeps each relation value to one byte.
    /// </summary>
    public enum TeamRelation : byte
    {
        Neutral = 0,
        Ally = 1,
        Enemy = 2
    }

    public struct TeamId : IComponentData
    {
        [GhostField]
        public byte Value;
    }

    public struct TeamScore : IComponentData
    {
        [GhostField]
        public long Value;
    }

    public struct TeamMarkerRadiusOffset : IComponentData
    {
        [GhostField]
        public float Value;
    }
}
