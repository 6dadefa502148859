/*
 * Network message that names a single upgrade by its id.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    public struct UpgradeRpc : IRpcCommand
    {
        public FixedString64Bytes UpgradeId;
    }
}
