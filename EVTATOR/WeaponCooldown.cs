/*
 * Remaining weapon cooldown that exists only on server and predicted prefabs, is sent only to the
 * owning client, and covers child entities too.
 */
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    [GhostComponent(
        PrefabType = GhostPrefabType.Server | GhostPrefabType.AllPredicted,
        OwnerSendType = SendToOwnerType.SendToOwner,
        SendDataForChildEntity = true)]
    public struct WeaponCooldown : IComponentData
    {
        [GhostField] public float Remaining;
    }
}
