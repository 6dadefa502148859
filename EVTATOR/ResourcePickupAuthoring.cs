/*
 * Bakes a resource pickup prefab entity with a dynamic transform and four pickup components, all
 * at their default values. The authoring component has no fields, so every instance bakes
 * identically.
 */
using Unity.Entities;

namespace EVTATOR
{
    public sealed class ResourcePickupAuthoring : UnityEngine.MonoBehaviour
    {
        private sealed class ResourcePickupBaker : Baker<ResourcePickupAuthoring>
        {
            public override void Bake(ResourcePickupAuthoring authoring)
            {
                // Pickup components are added with default values only.
                Entity entity = GetEntity(TransformUsageFlags.Dynamic);
                AddComponent<ResourcePickupTag>(entity);
                AddComponent<ResourcePickup>(entity);
                AddComponent<ResourcePickupTarget>(entity);
                AddComponent<ResourcePickupLifetime>(entity);
            }
        }
    }
}
