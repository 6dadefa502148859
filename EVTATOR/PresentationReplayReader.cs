/*
 * Decodes a binary replay stream. The stream starts with a magic number, a version of 1 or 2 and a
 * sample rate, followed by typed records up to an end record or the end of the stream. The
 * constructor scans the whole stream once: it decodes actor and laser definitions and VFX events
 * into memory, stores only time and offset for frames, and takes the duration as the largest frame
 * or end-record time. Frames are decoded on demand by seeking back to a stored offset, so every
 * call moves the one shared stream position.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Unity.Mathematics;
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Sample-major records are decoded through an index built by a
    /// forward-only scan. Only the bracketing frames are materialized per cursor
    /// movement, independent of recording duration. Legacy version-1 records omit
    /// the trailing direction and muzzle fields; reading them preserves identity
    /// and pose and supplies zero direction/ownership values.
    /// </summary>
    public sealed class PresentationReplayReader : IDisposable
    {
        /// <summary>
        /// A sample is 32 bytes: a 4-byte id, a 12-byte position and a 16-byte rotation. Version 2
        /// adds 8 bytes of direction and 4 bytes of muzzle slot, giving 44. A laser sample is 4 +
        /// 12 + 12 + 1 + 1 = 30 bytes.
        /// </summary>
        private const int LegacySampleByteCount = 32;
        private const int CurrentSampleByteCount = 44;
        private const int LaserSampleByteCount = 30;

        private readonly BinaryReader reader;
        private readonly List<FrameIndex> frames = new();
        private readonly Dictionary<int, PresentationReplayActorDefinition> actorDefinitions = new();
        private readonly Dictionary<int, PresentationReplayLaserDefinition> laserDefinitions = new();
        private readonly List<PresentationReplayVfxEvent> vfxEvents = new();

        public PresentationReplayReader(Stream stream, bool leaveOpen = false)
        {
            // Seeking is required because the scan skips frame payloads and ReadFrame jumps back
            // to indexed offsets.
            if (stream == null || !stream.CanRead || !stream.CanSeek)
                throw new ArgumentException("Replay stream must be readable and seekable.", nameof(stream));

            // Strings in records are length-prefixed UTF-8 as read by BinaryReader.ReadString.
            // Without leaveOpen, disposing closes the stream.
            reader = new BinaryReader(stream, Encoding.UTF8, leaveOpen);
            if (reader.ReadInt32() != PresentationReplayWriter.Magic)
                throw new InvalidDataException("Unknown presentation replay file.");
            int version = reader.ReadInt32();
            if (version != 1 && version != 2)
                throw new InvalidDataException($"Unsupported presentation replay version {version}.");

            Version = version;
            SampleRate = reader.ReadSingle();
            ScanRecords();
        }

        public int Version { get; }
        public float SampleRate { get; }
        public double DurationSeconds { get; private set; }
        public IReadOnlyDictionary<int, PresentationReplayActorDefinition> ActorDefinitions => actorDefinitions;
        public IReadOnlyDictionary<int, PresentationReplayLaserDefinition> LaserDefinitions => laserDefinitions;
        public IReadOnlyList<PresentationReplayVfxEvent> VfxEvents => vfxEvents;

        /// <summary>
        /// Finds the adjacent pair at once. A scrubber must not perform two
        /// independent lower-bound searches per pointer event.
        /// </summary>
        public bool TryReadFramePair(double timeSeconds, out PresentationReplayFrame before,
            out PresentationReplayFrame after)
        {
            // An empty recording yields null frames and false; callers must check the result
            // before using them.
            if (frames.Count == 0)
            {
                before = null;
                after = null;
                return false;
            }

            // Example with frames at 0.0, 0.5 and 1.0 s: t = 0.7 gives frames 1 and 2; t = 0.5
            // hits frame 1 exactly, so both outputs are frame 1; t = 2 is past the end, so both
            // are the last frame. Negative times search from 0 and return the first frame twice.
            int upperIndex = FindFirstFrameAtOrAfter(Math.Max(0d, timeSeconds));
            int lowerIndex = Math.Max(0, upperIndex - 1);
            if (upperIndex >= frames.Count)
            {
                upperIndex = frames.Count - 1;
                lowerIndex = upperIndex;
            }
            else if (frames[upperIndex].TimeSeconds <= timeSeconds)
            {
                lowerIndex = upperIndex;
            }

            before = ReadFrame(frames[lowerIndex]);
            // When both indices match, before and after are the same object and decoding happens
            // only once.
            after = upperIndex == lowerIndex ? before : ReadFrame(frames[upperIndex]);
            return true;
        }

        public void Dispose() => reader.Dispose();

        private void ScanRecords()
        {
            // Scanning stops at the end of the stream or at an end record, so any bytes after an
            // end record are never read.
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                // The offset points at the type byte, which lets ReadFrame verify it is landing on
                // a frame record.
                long recordOffset = reader.BaseStream.Position;
                byte type = reader.ReadByte();
                switch (type)
                {
                    case PresentationReplayWriter.ActorDefinitionRecord:
                        ReadActorDefinition();
                        break;
                    case PresentationReplayWriter.FrameRecord:
                    {
                        double timeSeconds = reader.ReadDouble();
                        int sampleCount = reader.ReadInt32();
                        if (sampleCount < 0)
                            throw new InvalidDataException("Replay frame has a negative sample count.");
                        // The frame index is binary-searched later, so frames are expected in
                        // ascending time order in the file.
                        frames.Add(new FrameIndex(timeSeconds, recordOffset));
                        int actorSampleStride = Version >= 2 ? CurrentSampleByteCount : LegacySampleByteCount;
                        // The checked multiplication throws on overflow instead of wrapping, so a
                        // huge count cannot turn into a backward seek.
                        reader.BaseStream.Seek(checked((long)sampleCount * actorSampleStride), SeekOrigin.Current);
                        if (Version >= 2)
                        {
                            int laserSampleCount = reader.ReadInt32();
                            if (laserSampleCount < 0)
                                throw new InvalidDataException("Replay frame has a negative laser sample count.");
                            reader.BaseStream.Seek(laserSampleCount * (long)LaserSampleByteCount, SeekOrigin.Current);
                        }
                        DurationSeconds = Math.Max(DurationSeconds, timeSeconds);
                        break;
                    }
                    case PresentationReplayWriter.VfxRecord:
                        vfxEvents.Add(ReadVfx());
                        break;
                    case PresentationReplayWriter.LaserDefinitionRecord:
                        ReadLaserDefinition();
                        break;
                    case PresentationReplayWriter.EndRecord:
                        // The end record's time can extend the duration past the last frame, but
                        // never shortens it.
                        DurationSeconds = Math.Max(DurationSeconds, reader.ReadDouble());
                        return;
                    default:
                        // Any unknown type aborts construction, because without a known length the
                        // remaining records cannot be located.
                        throw new InvalidDataException($"Unknown replay record type {type}.");
                }
            }
        }

        private void ReadActorDefinition()
        {
            int actorId = reader.ReadInt32();
            var definition = new PresentationReplayActorDefinition(actorId,
                (PresentationReplayActorKind)reader.ReadByte(),
                reader.ReadString(), reader.ReadByte(), reader.ReadBoolean());
            // A repeated actor id replaces the earlier definition; the same holds for laser ids.
            actorDefinitions[actorId] = definition;
        }

        private PresentationReplayVfxEvent ReadVfx() =>
            new(reader.ReadDouble(), (PresentationReplayVfxKind)reader.ReadByte(),
                reader.ReadString(), reader.ReadByte(), ReadVector3(), ReadQuaternion());

        private void ReadLaserDefinition()
        {
            int laserId = reader.ReadInt32();
            laserDefinitions[laserId] = new PresentationReplayLaserDefinition(
                laserId, reader.ReadString(), reader.ReadByte());
        }

        private PresentationReplayFrame ReadFrame(in FrameIndex frameIndex)
        {
            reader.BaseStream.Position = frameIndex.Offset;
            if (reader.ReadByte() != PresentationReplayWriter.FrameRecord)
                throw new InvalidDataException("Replay frame index points to an invalid record.");

            double timeSeconds = reader.ReadDouble();
            int count = reader.ReadInt32();
            var samples = new List<PresentationReplayActorSample>(count);
            for (int i = 0; i < count; i++)
                samples.Add(ReadActorSample());

            // Version 1 frames contain no laser block, so they return an empty laser list.
            var laserSamples = new List<PresentationReplayLaserSample>();
            if (Version >= 2)
            {
                int laserCount = reader.ReadInt32();
                if (laserCount < 0)
                    throw new InvalidDataException("Replay frame has a negative laser sample count.");
                laserSamples.Capacity = laserCount;
                for (int i = 0; i < laserCount; i++)
                    laserSamples.Add(new PresentationReplayLaserSample(
                        reader.ReadInt32(), ReadVector3(), ReadVector3(), reader.ReadBoolean(), reader.ReadBoolean()));
            }

            return new PresentationReplayFrame(timeSeconds, samples, laserSamples);
        }

        private PresentationReplayActorSample ReadActorSample()
        {
            int actorId = reader.ReadInt32();
            Vector3 position = ReadVector3();
            Quaternion rotation = ReadQuaternion();
            float2 direction = Version >= 2
                ? new float2(reader.ReadSingle(), reader.ReadSingle())
                : float2.zero;
            float freshMuzzleSlot = Version >= 2
                ? reader.ReadSingle()
                : 0f;
            return new PresentationReplayActorSample(actorId, position, rotation, direction, freshMuzzleSlot);
        }

        /// <summary>
        /// Lower-bound search: returns the first frame with time at or after timeSeconds, or
        /// frames.Count when every frame is earlier.
        /// </summary>
        private int FindFirstFrameAtOrAfter(double timeSeconds)
        {
            int left = 0;
            int right = frames.Count;
            while (left < right)
            {
                int middle = left + ((right - left) / 2);
                if (frames[middle].TimeSeconds < timeSeconds)
                    left = middle + 1;
                else
                    right = middle;
            }
            return left;
        }

        private Vector3 ReadVector3() => new(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());

        private Quaternion ReadQuaternion() =>
            new(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());

        private readonly struct FrameIndex
        {
            public FrameIndex(double timeSeconds, long offset)
            {
                TimeSeconds = timeSeconds;
                Offset = offset;
            }
            public double TimeSeconds { get; }
            public long Offset { get; }
        }
    }
}
