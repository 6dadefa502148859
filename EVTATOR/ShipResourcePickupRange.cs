using Unity.Entities;
using Unity.Mathematics;

namespace EVTATOR
{
    /// <summary>
    /// Радиусы подбора ресурсов от центра корабля.
    /// AttractionRadius — зона притяжения, CollectionRadius — зона сбора;
    /// оба включают радиус коллизии корабля.
    /// </summary>
    public struct ShipResourcePickupRange : IComponentData
    {
        public float AttractionRadius;
        public float CollectionRadius;

        public static ShipResourcePickupRange FromDefinition(
            float collisionRadius,
            float attractionRange,
            float collectionPadding)
        {
            // Negative inputs count as zero. Example: collision radius 1.5, range 4 and padding
            // 0.5 give attraction 5.5 and collection 2.
            float safeCollisionRadius = math.max(0f, collisionRadius);
            return new ShipResourcePickupRange {
                AttractionRadius = safeCollisionRadius + math.max(0f, attractionRange),
                CollectionRadius = safeCollisionRadius + math.max(0f, collectionPadding)
            };
        }
    }
}
