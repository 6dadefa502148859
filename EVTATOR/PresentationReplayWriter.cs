/*
 * Serializes a replay as a little-endian binary stream: a header of magic value, version and
 * sample rate, then tagged records for actor definitions, laser definitions, frames and VFX
 * events, closed by an end record holding the duration. Strings are written length-prefixed in
 * UTF-8. After Complete every write method throws, and Dispose completes with a zero duration if
 * needed before closing the BinaryWriter, and with it the stream unless leaveOpen was set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace EVTATOR
{
    public sealed class PresentationReplayWriter : IDisposable
    {
        internal const int Magic = 827478099; // "SPR1"
        internal const int Version = 2;
        /// <summary>
        /// Each record begins with one of these one-byte tags, followed by that record's fields in
        /// a fixed order.
        /// </summary>
        internal const byte ActorDefinitionRecord = 1;
        internal const byte FrameRecord = 2;
        internal const byte VfxRecord = 3;
        internal const byte LaserDefinitionRecord = 4;
        internal const byte EndRecord = 255;

        private readonly BinaryWriter writer;
        private bool completed;

        /// <summary>
        /// The header is written here, so a reader finds magic, version and sample rate as the
        /// first fields of every file.
        /// </summary>
        public PresentationReplayWriter(Stream stream, float sampleRate, bool leaveOpen = false)
        {
            if (stream == null || !stream.CanWrite)
                throw new ArgumentException("Replay stream must be writable.", nameof(stream));
            if (float.IsNaN(sampleRate) || float.IsInfinity(sampleRate) || sampleRate <= 0f)
                throw new ArgumentOutOfRangeException(nameof(sampleRate));
            writer = new BinaryWriter(stream, Encoding.UTF8, leaveOpen);
            writer.Write(Magic);
            writer.Write(Version);
            writer.Write(sampleRate);
        }

        /// <summary>
        /// Field order: tag, actor id, kind as a byte, definition id string, team id, local-player
        /// flag.
        /// </summary>
        public void WriteActorDefinition(in PresentationReplayActorDefinition definition)
        {
            EnsureWritable();
            writer.Write(ActorDefinitionRecord);
            writer.Write(definition.ActorId);
            writer.Write((byte)definition.Kind);
            writer.Write(definition.DefinitionId);
            writer.Write(definition.TeamId);
            writer.Write(definition.IsLocalPlayer);
        }

        /// <summary>
        /// Writes a frame with a laser count of zero.
        /// </summary>
        public void WriteFrame(double timeSeconds, IReadOnlyList<PresentationReplayActorSample> samples)
        {
            WriteFrame(timeSeconds, samples, null);
        }

        public void WriteLaserDefinition(in PresentationReplayLaserDefinition definition)
        {
            EnsureWritable();
            writer.Write(LaserDefinitionRecord);
            writer.Write(definition.LaserId);
            writer.Write(definition.WeaponDefinitionId);
            writer.Write(definition.TeamId);
        }

        /// <summary>
        /// Field order: tag, time, actor count, then per actor id, position x y z, rotation x y z
        /// w, linear thrust x and y only, and angular thrust; then laser count and per laser id,
        /// start, end, firing and contact flags. A null list is written as count zero.
        /// </summary>
        public void WriteFrame(
            double timeSeconds,
            IReadOnlyList<PresentationReplayActorSample> samples,
            IReadOnlyList<PresentationReplayLaserSample> laserSamples)
        {
            EnsureWritable();
            writer.Write(FrameRecord);
            writer.Write(timeSeconds);
            int count = samples != null ? samples.Count : 0;
            writer.Write(count);
            for (int index = 0; index < count; ++index)
            {
                PresentationReplayActorSample sample = samples[index];
                writer.Write(sample.ActorId);
                WriteVector3(sample.Position);
                WriteQuaternion(sample.Rotation);
                writer.Write(sample.LinearThrust.x);
                writer.Write(sample.LinearThrust.y);
                writer.Write(sample.AngularThrust);
            }
            int laserCount = laserSamples != null ? laserSamples.Count : 0;
            writer.Write(laserCount);
            for (int index = 0; index < laserCount; ++index)
            {
                PresentationReplayLaserSample sample = laserSamples[index];
                writer.Write(sample.LaserId);
                WriteVector3(sample.Start);
                WriteVector3(sample.End);
                writer.Write(sample.IsFiring);
                writer.Write(sample.HasContact);
            }
        }

        /// <summary>
        /// Field order: tag, time, kind as a byte, definition id string, team id, position,
        /// rotation.
        /// </summary>
        public void WriteVfx(in PresentationReplayVfxEvent replayEvent)
        {
            EnsureWritable();
            writer.Write(VfxRecord);
            writer.Write(replayEvent.TimeSeconds);
            writer.Write((byte)replayEvent.Kind);
            writer.Write(replayEvent.DefinitionId);
            writer.Write(replayEvent.TeamId);
            WriteVector3(replayEvent.Position);
            WriteQuaternion(replayEvent.Rotation);
        }

        /// <summary>
        /// Repeat calls do nothing; the flush pushes buffered bytes to the stream before completion
        /// is marked.
        /// </summary>
        public void Complete(double durationSeconds)
        {
            if (completed)
                return;
            writer.Write(EndRecord);
            writer.Write(Math.Max(0d, durationSeconds));
            writer.Flush();
            completed = true;
        }

        /// <summary>
        /// The finally block closes the BinaryWriter even when writing the end record throws.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (!completed)
                    Complete(0d);
            }
            finally
            {
                writer.Dispose();
            }
        }

        private void WriteVector3(Vector3 value)
        {
            writer.Write(value.x);
            writer.Write(value.y);
            writer.Write(value.z);
        }

        private void WriteQuaternion(Quaternion value)
        {
            writer.Write(value.x);
            writer.Write(value.y);
            writer.Write(value.z);
            writer.Write(value.w);
        }

        private void EnsureWritable()
        {
            if (completed)
                throw new InvalidOperationException("Replay writer is already complete.");
        }
    }
}
