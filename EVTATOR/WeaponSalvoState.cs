/*
 * Salvo progress (shots left, next shot index, next shot time) as a predicted ghost component,
 * sent only to the owner and also sent for child entities.
 */
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    /// <summary>
    /// Owner-spillable salvo memory for the projectile-weapon secondary action.
    /// </summary>
    [GhostComponent(
        PrefabType = GhostPrefabType.AllPredicted,
        OwnerSendType = SendToOwnerType.SendToOwner,
        SendDataForChildEntity = true)]
    public struct WeaponSalvoState : IComponentData
    {
        [GhostField]
        public byte ShotsRemaining;
        [GhostField]
        public byte NextShotIndex;
        [GhostField]
        public float NextShotSeconds;
    }
}
