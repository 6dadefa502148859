/*
 * Records presentation state from the client ECS world into a binary replay file while recording
 * is on. TryStartRecording opens a new file and a PresentationReplayWriter, subscribes to
 * published VFX signals and captures a first frame at time zero; LateUpdate then captures a frame
 * whenever real elapsed time reaches the next sample time. Each capture walks the actor and laser
 * queries, gives each entity a stable integer id, writes a definition record the first time an
 * entity is captured, and then writes one frame holding every sample. Ids of entities missing from
 * a capture are forgotten, so an entity that comes back gets a new id and definition.
 * StopRecording, OnDisable and OnDestroy finish the file and release the writer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Unity.Collections;
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;

namespace EVTATOR
{
    public sealed class PresentationReplayRecorder : MonoBehaviour
    {
        /// <summary>
        /// The capture interval is 1/sampleRate seconds, so 30 gives a frame about every 0.033 s;
        /// the value is also written into the file header by the writer constructor.
        /// </summary>
        [SerializeField, Min(1f)]
        [Tooltip("Частота записи presentation-состояния в кадрах в секунду; видео затем интерполируется независимо.")]
        private float sampleRate = 30f;

        /// <summary>
        /// Set when recording starts; LateUpdate stops recording once this world is no longer
        /// created instead of reading its queries.
        /// </summary>
        private World world;
        private EntityQuery actorQuery;
        private EntityQuery laserQuery;
        /// <summary>
        /// queryCreated and queryWorld record which world the two queries belong to, so EnsureQuery
        /// rebuilds them when the default world changes and disposal happens only while that world
        /// still exists.
        /// </summary>
        private bool queryCreated;
        private World queryWorld;
        /// <summary>
        /// Entity to replay actor id for the current recording; ids start at 1 and only increase,
        /// and an entry is removed as soon as its entity is absent from a capture.
        /// </summary>
        private readonly Dictionary<Entity, int> actorIds = new Dictionary<Entity, int>();
        /// <summary>
        /// Scratch collections reused by every capture to find ids whose entities were not seen
        /// this time, without allocating per frame.
        /// </summary>
        private readonly HashSet<Entity> observedEntities = new HashSet<Entity>();
        private readonly List<Entity> staleEntities = new List<Entity>();
        private readonly List<PresentationReplayActorSample> samples = new List<PresentationReplayActorSample>();
        /// <summary>
        /// Laser counterparts of the actor id map and scratch collections, kept in a separate id
        /// space starting at 1.
        /// </summary>
        private readonly Dictionary<Entity, int> laserIds = new Dictionary<Entity, int>();
        private readonly HashSet<Entity> observedLasers = new HashSet<Entity>();
        private readonly List<Entity> staleLasers = new List<Entity>();
        private readonly List<PresentationReplayLaserSample> laserSamples = new List<PresentationReplayLaserSample>();
        private FileStream stream;
        private PresentationReplayWriter writer;
        /// <summary>
        /// Real time since startup at which recording began; frame and VFX times are measured from
        /// it with realtimeSinceStartup, so Time.timeScale does not affect them.
        /// </summary>
        private double startedAt;
        /// <summary>
        /// Elapsed time at which the next frame is due; LateUpdate compares against it.
        /// </summary>
        private double nextSampleAt;
        private int nextActorId;
        private int nextLaserId;

        public bool IsRecording { get; private set; }
        public string ActiveReplayPath { get; private set; }

        /// <summary>
        /// Returns false when already recording, when the default world is not a client world, or
        /// when query creation, path creation or opening the file throws; in the last case whatever
        /// was opened is released before returning.
        /// </summary>
        public bool TryStartRecording()
        {
            if (IsRecording)
                return false;
            world = World.DefaultGameObjectInjectionWorld;
            if (!NetworkWorldSelection.IsClientWorld(world))
            {
                Debug.LogError("Presentation replay recording requires an active ClientWorld.", this);
                return false;
            }
            try
            {
                EnsureQuery();
                ActiveReplayPath = PresentationReplayPaths.CreateTimestampedPath();
                // FileMode.CreateNew throws if a file already exists at the path instead of
                // overwriting it; the catch below logs that and returns false.
                stream = new FileStream(
                    ActiveReplayPath,
                    FileMode.CreateNew,
                    FileAccess.Write,
                    FileShare.Read,
                    65536,
                    FileOptions.SequentialScan);
                // The writer constructor writes the header at once and throws for a non-positive
                // or non-finite sampleRate; leaveOpen is not passed, so disposing the writer also
                // closes the file.
                writer = new PresentationReplayWriter(stream, sampleRate);
            }
            catch (Exception exception)
            {
                // When the writer constructor threw, writer is still null and ReleaseWriter
                // disposes the bare stream instead.
                ReleaseWriter();
                Debug.LogException(exception, this);
                return false;
            }
            // Ids from an earlier recording are dropped so each file numbers its actors and lasers
            // from 1 again.
            actorIds.Clear();
            laserIds.Clear();
            nextActorId = 1;
            nextLaserId = 1;
            startedAt = Time.realtimeSinceStartupAsDouble;
            nextSampleAt = 0d;
            // Removed again in StopRecording; RecordVfx also checks IsRecording and writer, so a
            // call after stopping writes nothing.
            PresentationReplayVfxEvents.Published += RecordVfx;
            IsRecording = true;
            // An immediate capture makes the first frame in the file sit at time zero and
            // schedules the next one one interval later.
            CaptureAt(0d);
            Debug.Log($"Presentation replay recording started: {ActiveReplayPath}", this);
            return true;
        }

        public void StopRecording()
        {
            if (!IsRecording)
                return;
            // Measured before the writer is released so the end record carries the real recording
            // length; Math.Max keeps it non-negative.
            double duration = Math.Max(0d, Time.realtimeSinceStartupAsDouble - startedAt);
            PresentationReplayVfxEvents.Published -= RecordVfx;
            // Cleared before Complete so the recorder counts as stopped even if Complete throws;
            // the finally block still releases the writer in that case.
            IsRecording = false;
            try
            {
                // After a successful Complete the writer is marked complete, so the Dispose in
                // ReleaseWriter does not append a second end record.
                writer?.Complete(duration);
            }
            catch (Exception exception)
            {
                Debug.LogException(exception, this);
            }
            finally
            {
                ReleaseWriter();
            }
            Debug.Log($"Presentation replay recording stopped: {ActiveReplayPath}", this);
        }

        private void LateUpdate()
        {
            if (!IsRecording)
                return;
            // A destroyed world ends the recording here, since its queries can no longer be read.
            if (world == null || !world.IsCreated)
            {
                StopRecording();
                return;
            }
            double elapsed = Math.Max(0d, Time.realtimeSinceStartupAsDouble - startedAt);
            // At most one frame is taken per LateUpdate, and the next due time is computed from
            // the actual capture time, not added to the old due time. With sampleRate 30, a
            // capture at 0.050 s sets the next to about 0.083 s, so a slow frame causes no burst
            // of catch-up frames.
            if (elapsed < nextSampleAt)
                return;
            CaptureAt(elapsed);
        }

        private void CaptureAt(double elapsed)
        {
            observedEntities.Clear();
            samples.Clear();
            using (NativeArray<Entity> entities = actorQuery.ToEntityArray(Allocator.Temp))
            {
                for (int index = 0; index < entities.Length; ++index)
                {
                    Entity entity = entities[index];
                    // For an unknown entity the candidate id is nextActorId, but it is only
                    // committed after TryCapture succeeds, so failed captures use up no ids.
                    bool created = !actorIds.TryGetValue(entity, out int actorId);
                    actorId = created ? nextActorId : actorId;
                    if (!PresentationReplayEntityCapture.TryCapture(
                            world.EntityManager,
                            entity,
                            actorId,
                            out PresentationReplayActorDefinition definition,
                            out PresentationReplayActorSample sample))
                    {
                        // A skipped entity is not marked observed; if it already had an id,
                        // RemoveStaleActors drops it and it is defined again under a new id when a
                        // later capture succeeds.
                        continue;
                    }
                    if (created)
                    {
                        actorIds.Add(entity, actorId);
                        nextActorId++;
                        // The definition is written before the frame that carries this actor's
                        // first sample, so in the file a definition always comes before samples
                        // with its id.
                        writer.WriteActorDefinition(definition);
                    }
                    observedEntities.Add(entity);
                    samples.Add(sample);
                }
                // Actor and laser id maps are pruned in the same capture, and both sample lists go
                // into one frame record with a single timestamp.
                RemoveStaleActors();
                CaptureLasers();
                writer.WriteFrame(elapsed, samples, laserSamples);
                // Math.Max guards the division; the Min(1) attribute only limits values set in the
                // inspector.
                nextSampleAt = elapsed + 1d / Math.Max(1f, sampleRate);
            }
        }

        /// <summary>
        /// Follows the same id, definition and pruning scheme as the actor loop in CaptureAt,
        /// filling laserSamples for the frame CaptureAt writes next.
        /// </summary>
        private void CaptureLasers()
        {
            observedLasers.Clear();
            laserSamples.Clear();
            using (NativeArray<Entity> entities = laserQuery.ToEntityArray(Allocator.Temp))
            {
                for (int index = 0; index < entities.Length; ++index)
                {
                    Entity entity = entities[index];
                    bool created = !laserIds.TryGetValue(entity, out int laserId);
                    laserId = created ? nextLaserId : laserId;
                    if (!PresentationReplayLaserCapture.TryCapture(
                            world.EntityManager,
                            entity,
                            laserId,
                            out PresentationReplayLaserDefinition definition,
                            out PresentationReplayLaserSample sample))
                        continue;
                    if (created)
                    {
                        laserIds.Add(entity, laserId);
                        nextLaserId++;
                        writer.WriteLaserDefinition(definition);
                    }
                    observedLasers.Add(entity);
                    laserSamples.Add(sample);
                }
                // Stale keys are collected first because removing entries from a Dictionary while
                // enumerating its Keys throws.
                staleLasers.Clear();
                foreach (Entity entity in laserIds.Keys)
                    if (!observedLasers.Contains(entity))
                        staleLasers.Add(entity);
                for (int index = 0; index < staleLasers.Count; ++index)
                    laserIds.Remove(staleLasers[index]);
            }
        }

        /// <summary>
        /// The event is stamped with the current elapsed time and written at once, so VFX records
        /// fall between frame records in the file in the order they happen, with times that need
        /// not match any frame time.
        /// </summary>
        private void RecordVfx(PresentationReplayVfxSignal signal)
        {
            if (!IsRecording || writer == null)
                return;
            writer.WriteVfx(new PresentationReplayVfxEvent(
                Math.Max(0d, Time.realtimeSinceStartupAsDouble - startedAt),
                signal.Kind,
                signal.DefinitionId,
                signal.TeamId,
                signal.Position,
                signal.Rotation));
        }

        /// <summary>
        /// Queries are created against the world that is current at start and recreated when that
        /// world changes.
        /// </summary>
        private void EnsureQuery()
        {
            // Queries of an old world that is no longer created are not disposed here; the flag is
            // cleared before creation so a throw from CreateEntityQuery leaves no query marked as
            // valid.
            if (queryCreated && queryWorld == world)
                return;
            if (queryCreated && queryWorld != null && queryWorld.IsCreated)
            {
                actorQuery.Dispose();
                laserQuery.Dispose();
            }
            queryCreated = false;
            queryWorld = world;
            // Actors are non-prefab entities with a LocalTransform and at least one of the ship,
            // defense drone, asteroid or projectile tags.
            actorQuery = world.EntityManager.CreateEntityQuery(new EntityQueryDesc
            {
                All = new[]
                {
                    ComponentType.ReadOnly<LocalTransform>()
                },
                Any = new[]
                {
                    ComponentType.ReadOnly<ShipTag>(),
                    ComponentType.ReadOnly<DefenseDroneTag>(),
                    ComponentType.ReadOnly<AsteroidTag>(),
                    ComponentType.ReadOnly<ProjectileTag>()
                },
                None = new[]
                {
                    ComponentType.ReadOnly<Prefab>()
                }
            });
            // Lasers are non-prefab entities that have all six weapon and laser components.
            laserQuery = world.EntityManager.CreateEntityQuery(new EntityQueryDesc
            {
                All = new[]
                {
                    ComponentType.ReadOnly<LocalTransform>(),
                    ComponentType.ReadOnly<WeaponOwner>(),
                    ComponentType.ReadOnly<WeaponMountOffset>(),
                    ComponentType.ReadOnly<WeaponMuzzleOffset>(),
                    ComponentType.ReadOnly<GameplayDefinitionId>(),
                    ComponentType.ReadOnly<ContinuousLaserState>()
                },
                None = new[]
                {
                    ComponentType.ReadOnly<Prefab>()
                }
            });
            queryCreated = true;
        }

        private void RemoveStaleActors()
        {
            staleEntities.Clear();
            // Keys are collected before removal because the Dictionary cannot be changed while its
            // Keys are enumerated.
            foreach (Entity entity in actorIds.Keys)
            {
                if (!observedEntities.Contains(entity))
                    staleEntities.Add(entity);
            }
            for (int index = 0; index < staleEntities.Count; ++index)
                actorIds.Remove(staleEntities[index]);
        }

        /// <summary>
        /// The writer owns the stream, so disposing it also closes the file and first writes a
        /// zero-duration end record if Complete has not run; the stream is disposed alone only when
        /// no writer was built.
        /// </summary>
        private void ReleaseWriter()
        {
            if (writer != null)
                writer.Dispose();
            else
                stream?.Dispose();
            writer = null;
            stream = null;
        }

        private void OnDisable()
        {
            StopRecording();
        }

        /// <summary>
        /// Stops recording first so the file is finished, then disposes the queries only while the
        /// world that owns them still exists.
        /// </summary>
        private void OnDestroy()
        {
            StopRecording();
            if (queryCreated && queryWorld != null && queryWorld.IsCreated)
            {
                actorQuery.Dispose();
                laserQuery.Dispose();
            }
            queryCreated = false;
        }
    }
}
