using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    /// <summary>
    /// Cosmetic projectile-availability poll; missile gameplay readiness lives on NextFireAt.
    /// </summary>
    [GhostComponent(SendDataForChildEntity = true)]
    public struct WeaponLoadedProjectileState : IComponentData
    {
        [GhostField]
        public byte Ready;
    }
}
