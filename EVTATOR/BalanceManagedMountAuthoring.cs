/*
 * Stores three serialized string identifiers for a weapon mount: the owner's stable ID, the mount
 * point ID and the weapon's stable ID. Configure sets all three together, and read-only properties
 * expose them.
 */
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Records the owner, mount point and weapon of a balance-managed weapon mount.
    /// </summary>
    public sealed class BalanceManagedMountAuthoring : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("Stable ID объекта-владельца установки.")]
        private string ownerStableId;

        [SerializeField]
        [Tooltip("Устойчивый ID точки установки внутри владельца.")]
        private string mountId;

        [SerializeField]
        [Tooltip("Stable ID оружия, prefab которого установлен в этой точке.")]
        private string weaponStableId;

        public string OwnerStableId => ownerStableId;
        public string MountId => mountId;
        public string WeaponStableId => weaponStableId;

        /// <summary>
        /// Overwrites all three IDs without checking them, so null or empty strings are stored as
        /// given.
        /// </summary>
        public void Configure(string ownerId, string id, string weaponId)
        {
            ownerStableId = ownerId;
            mountId = id;
            weaponStableId = weaponId;
        }
    }
}
