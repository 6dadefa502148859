/*
 * Replicated warp entry from a start position to an end position, timed both in seconds and in
 * tick counts.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;

namespace EVTATOR
{
    public struct WarpEntryState : IComponentData
    {
        [GhostField] public float2 StartPosition;
        [GhostField] public float2 EndPosition;
        [GhostField] public float StartedAt;
        [GhostField] public float Duration;
        [GhostField] public uint StartedAtTick;
        [GhostField] public uint DurationTicks;
    }
}
