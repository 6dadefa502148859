/*
 * Defines the VFX signal that gameplay presentation code publishes, the timestamped event that
 * replays store, and the static hub that connects them. The signal carries no time; the recorder's
 * handler adds the elapsed recording time when it turns a signal into an event. Both constructors
 * replace a null definition id with an empty string, so the writer's BinaryWriter.Write(string),
 * which throws on null, never receives one.
 */
using System;
using UnityEngine;

namespace EVTATOR
{
    public readonly struct PresentationReplayVfxEvent
    {
        public PresentationReplayVfxEvent(
            double timeSeconds,
            PresentationReplayVfxKind kind,
            string definitionId,
            byte teamId,
            Vector3 position,
            Quaternion rotation)
        {
            TimeSeconds = timeSeconds;
            Kind = kind;
            DefinitionId = definitionId ?? string.Empty;
            TeamId = teamId;
            Position = position;
            Rotation = rotation;
        }

        public double TimeSeconds { get; }
        public PresentationReplayVfxKind Kind { get; }
        public string DefinitionId { get; }
        public byte TeamId { get; }
        public Vector3 Position { get; }
        public Quaternion Rotation { get; }
    }

    public readonly struct PresentationReplayVfxSignal
    {
        public PresentationReplayVfxSignal(
            PresentationReplayVfxKind kind,
            string definitionId,
            byte teamId,
            Vector3 position,
            Quaternion rotation)
        {
            Kind = kind;
            DefinitionId = definitionId ?? string.Empty;
            TeamId = teamId;
            Position = position;
            Rotation = rotation;
        }

        public PresentationReplayVfxKind Kind { get; }
        public string DefinitionId { get; }
        public byte TeamId { get; }
        public Vector3 Position { get; }
        public Quaternion Rotation { get; }
    }

    /// <summary>
    /// Domain-free transient VFX notifications.
    /// Recorder and transient presentation pools depend on this boundary, not on each other.
    /// </summary>
    public static class PresentationReplayVfxEvents
    {
        /// <summary>
        /// A static event; handlers stay attached until removed, so every subscriber must
        /// unsubscribe when it stops.
        /// </summary>
        public static event Action<PresentationReplayVfxSignal> Published;

        /// <summary>
        /// Invokes handlers synchronously on the caller's thread; with no subscribers the signal is
        /// dropped.
        /// </summary>
        public static void Publish(in PresentationReplayVfxSignal signal)
        {
            Published?.Invoke(signal);
        }

        /// <summary>
        /// SubsystemRegistration runs at the start of play mode, clearing handlers left over from
        /// an earlier session when domain reload is skipped.
        /// </summary>
        [UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Reset()
        {
            Published = null;
        }
    }
}
