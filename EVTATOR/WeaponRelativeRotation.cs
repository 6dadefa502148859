/*
 * Weapon relative rotation quaternion that exists only on server and predicted prefabs and is sent
 * only to the owning client, child entities included.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;

namespace EVTATOR
{
    [GhostComponent(
        PrefabType = GhostPrefabType.Server | GhostPrefabType.AllPredicted,
        OwnerSendType = SendToOwnerType.SendToOwner,
        SendDataForChildEntity = true)]
    public struct WeaponRelativeRotation : IComponentData
    {
        [GhostField]
        public quaternion Value;
    }
}
