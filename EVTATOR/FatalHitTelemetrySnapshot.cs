using Unity.Collections;
using Unity.Entities;

namespace EVTATOR
{
    /// <summary>
    /// Durable per-character server snapshot used by fatal-hit telemetry. Entity
    /// references are intentionally excluded so the snapshot survives scene transfer.
    /// </summary>
    public struct FatalHitTelemetrySnapshot : IComponentData
    {
        public byte Captured;

        public byte VictimIsBot;
        public byte KillerIsBot;
        public uint VictimSessionId;
        public uint KillerSessionId;
        public FixedString64Bytes VictimName;
        public FixedString64Bytes KillerName;
        public FixedString64Bytes VictimHullId;
        public FixedString64Bytes KillerHullId;
        public FixedString64Bytes WeaponId;

        public float FatalDamage;
        public float VictimMaximumHealth;
        public float VictimAcceleration;
        public float VictimMaximumSpeed;
        public float KillerMaximumHealth;
        public float KillerAcceleration;
        public float KillerMaximumSpeed;

        public int VictimLevel;
        public int KillerLevel;
        public int VictimResourcesAtHit;
    }
}
