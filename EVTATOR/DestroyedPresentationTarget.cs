using Unity.Collections;
using Unity.Mathematics;

namespace EVTATOR
{
    /// <summary>
    /// An asteroid that disappeared from the client world, with where it was and what it was.
    /// </summary>
    public struct DestroyedPresentationTarget
    {
        public float3 Position;
        public FixedString64Bytes DefinitionId;
    }
}
