using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Collections;

namespace EVTATOR
{
    /// <summary>
    /// Buffered only by authoritative simulation systems. Server-local drop
    /// policy resolves requests into replicated tinted resource children.
    /// </summary>
    public struct ResourceDropRequest : IBufferElementData
    {
        /// <summary>
        /// Count times ValuePerPickup gives the total; for example, 5 pickups of 20 give 100.
        /// </summary>
        public Entity PickupPrefab;

        public Entity PreferredOwner;

        public FixedString64Bytes VisualDefinitionId;

        public float3 Position;

        public float ScatterRadius;

        public int Count;

        public int ValuePerPickup;

        /// <summary>
        /// The same seed gives the same scatter of positions.
        /// </summary>
        public uint RandomSeed;
    }
}
