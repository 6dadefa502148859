// Part of the Unity stand-in: Unity.NetCode.LowLevel reads of ghost snapshot buffers (see README, stubs/).
using Unity.Entities;

namespace Unity.NetCode.LowLevel
{
    /// <summary>Reads components out of a client ghost's snapshot buffers.</summary>
    public struct SnapshotDataLookupHelper
    {
        SnapshotDataBufferComponentLookup m_Lookup;

        public SnapshotDataLookupHelper(ref SystemState state, Entity ghostCollectionSingleton, Entity spawnedGhostEntityMapSingleton)
        {
            m_Lookup = default;
        }

        public void Update(ref SystemState state)
        {
        }

        public SnapshotDataBufferComponentLookup CreateSnapshotBufferLookup() => m_Lookup;
    }

    /// <summary>
    /// Component reads from snapshot history. The in-process link applies the server's state to the ghosts
    /// directly and writes no snapshot bytes, so a read succeeds only from a buffer that holds a snapshot: none does.
    /// </summary>
    public struct SnapshotDataBufferComponentLookup
    {
        public bool TryGetComponentDataFromSnapshotHistory<T>(int ghostType, ref DynamicBuffer<SnapshotDataBuffer> snapshotBuffer, out T component, int snapshotIndex)
            where T : unmanaged, IComponentData
        {
            component = default;
            return false;
        }

        public bool TryGetComponentDataFromSpawnBuffer<T>(in GhostSpawnBuffer spawn, in DynamicBuffer<SnapshotDataBuffer> snapshotData, out T component)
            where T : unmanaged, IComponentData
        {
            component = default;
            return false;
        }
    }
}
