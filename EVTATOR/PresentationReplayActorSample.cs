/*
 * Immutable pose of one replay actor at a single frame, keyed by actor id, with optional linear
 * and angular thrust values.
 */
using UnityEngine;

namespace EVTATOR
{
    public readonly struct PresentationReplayActorSample
    {
        /// <summary>
        /// Pose-only overload that records zero linear and angular thrust.
        /// </summary>
        public PresentationReplayActorSample(
            int actorId,
            Vector3 position,
            Quaternion rotation)
            : this(
                actorId,
                position,
                rotation,
                Unity.Mathematics.float2.zero,
                0f)
        {
        }

        public PresentationReplayActorSample(
            int actorId,
            Vector3 position,
            Quaternion rotation,
            Unity.Mathematics.float2 linearThrust,
            float angularThrust)
        {
            ActorId = actorId;
            Position = position;
            Rotation = rotation;
            LinearThrust = linearThrust;
            AngularThrust = angularThrust;
        }

        public int ActorId { get; }
        public Vector3 Position { get; }
        public Quaternion Rotation { get; }
        public Unity.Mathematics.float2 LinearThrust { get; }
        public float AngularThrust { get; }
    }
}
