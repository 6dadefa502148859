/*
 * Holds a single firing flag; it has no GhostField, so it is not replicated.
 */
using Unity.Entities;

namespace EVTATOR
{
    public struct FireInput : IComponentData
    {
        public bool IsFiring;
    }
}
