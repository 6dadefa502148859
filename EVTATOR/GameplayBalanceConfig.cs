/*
 * Balance tuning for death resource loss, killer transfer, respawn and reconnect timing, resource
 * pickups, and weapon velocity change per tick. Percents, exponents and times are floats, while
 * the risk threshold, minimum loss and per-drop pickup cap are ints. No field carries GhostField.
 */
using Unity.Entities;

namespace EVTATOR
{
    public struct GameplayBalanceConfig : IComponentData
    {
        public float MaximumDeathResourceLossPercent;
        public int DeathResourceFullRiskThreshold;
        public float DeathResourceLossExponent;
        public int MinimumDeathResourceLoss;
        public float KillerTransferPercent;
        public float RespawnDelaySeconds;
        public float ShipTerminalDelaySeconds;
        public float ReconnectGraceSeconds;
        public float ResourcePickupAttractionSpeed;
        public float ResourcePickupLifetimeSeconds;
        public int MaximumResourcePickupsPerDrop;
        public float MaximumWeaponVelocityDeltaPerTick;
    }
}
