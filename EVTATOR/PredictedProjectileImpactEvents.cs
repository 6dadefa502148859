/*
 * Static event hub for client-predicted projectile impacts: Publish hands the signal synchronously
 * to every Published subscriber, and does nothing when there are none. Reset clears all
 * subscribers when Unity registers subsystems on entering play mode, so handlers from an earlier
 * session do not persist when domain reload is off.
 */
using System;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace EVTATOR
{
    public static class PredictedProjectileImpactEvents
    {
        public static event Action<PredictedProjectileImpactSignal> Published;

        public static void Publish(in PredictedProjectileImpactSignal signal)
        {
            Published?.Invoke(signal);
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Reset()
        {
            Published = null;
        }
    }

    /// <summary>
    /// Immutable payload for one predicted impact: target entity, weapon definition, team, hit
    /// position, direction and impulse strength.
    /// </summary>
    public readonly struct PredictedProjectileImpactSignal
    {
        public readonly Entity Target;
        public readonly FixedString64Bytes WeaponDefinitionId;
        public readonly byte TeamId;
        public readonly float3 Position;
        public readonly float2 Direction;
        public readonly float ImpulseStrength;
        public readonly ManualProjectileState Shot;

        public PredictedProjectileImpactSignal(
            Entity target,
            FixedString64Bytes weaponDefinitionId,
            byte teamId,
            float3 position,
            float2 direction,
            float impulseStrength,
            ManualProjectileState shot = default)
        {
            Target = target;
            WeaponDefinitionId = weaponDefinitionId;
            TeamId = teamId;
            Position = position;
            Direction = direction;
            ImpulseStrength = impulseStrength;
            // Shot holds the default value when the caller omits it.
            Shot = shot;
        }
    }
}
