/*
 * Enableable component whose on/off bit is replicated to every ghost type; its fields have no
 * GhostField, so they are never sent.
 */
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    [GhostComponent(PrefabType = GhostPrefabType.All)]
    [GhostEnabledBit]
    public struct ShipTerminalState : IComponentData, IEnableableComponent
    {
        public uint StartedAtTick;
        public float ElapsedSeconds;
        public byte NotificationSent;
    }
}
