/*
 * Unsigned shot sequence number that exists on server and predicted prefabs and is sent only to
 * the owning client, child entities included.
 */
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    [GhostComponent(
        PrefabType = GhostPrefabType.Server | GhostPrefabType.AllPredicted,
        OwnerSendType = SendToOwnerType.SendToOwner,
        SendDataForChildEntity = true)]
    public struct WeaponShotSequence : IComponentData
    {
        [GhostField]
        public uint Value;
    }
}
