/*
 * Plays a recorded replay file back into the scene by creating and posing view objects, lasers and
 * particle effects from recorded data. A PresentationReplayReader supplies the data, a playback
 * clock holds the replay cursor, and a view factory builds the objects. TryStartPlayback loads the
 * file and starts the clock. Each LateUpdate advances the cursor and calls ApplyReplayTime, which
 * interpolates the two frames around the cursor, poses views and camera anchors, updates lasers,
 * and spawns or rebuilds one-shot VFX. While nothing is playing, LateUpdate instead copies the
 * live player target onto the camera anchors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Unity.Entities;
using Unity.NetCode;
using Unity.Transforms;
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Plays a recorded presentation replay by driving views, lasers and VFX
    /// from the recorded frames with an independent playback cursor.
    /// </summary>
    [DefaultExecutionOrder(-50)]
    public sealed class PresentationReplayPlayer : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("Каталог definitions для создания replay-view и VFX из стабильных идентификаторов.")]
        private GameBalanceCatalog catalog;

        [SerializeField]
        [Tooltip("Командная палитра для окраски replay-view и записанных VFX.")]
        private TeamPresentationDefinition teamPresentation;

        [SerializeField]
        [Tooltip("Камера, по viewport которой cull-ятся replay-астероиды и снаряды.")]
        private Camera playbackCamera;

        [SerializeField]
        [Tooltip("Имя .serp-файла из Recordings/Replays. Пустое значение автоматически выбирает самую свежую запись.")]
        private string replayFileName;

        [SerializeField]
        [Tooltip("Начало интересующего фрагмента в исходной replay-записи, секунды.")]
        [Min(0f)]
        private float replayStartSeconds;

        [SerializeField]
        [Range(0.25f, 2f)]
        [Tooltip("Скорость автономного воспроизведения replay: от 0.25x до 2x.")]
        private float playbackSpeed = 1f;

        [SerializeField]
        [Tooltip("ReplayActorId для выбранной камерой цели; 0 использует локального игрока.")]
        [Min(0f)]
        private int selectedActorId;

        [SerializeField]
        [Min(0f)]
        [Tooltip("Предварительный прогон VFX перед началом выбранного фрагмента, секунды.")]
        private float vfxPreRollSeconds = 2f;

        [SerializeField]
        [Tooltip("Стабильный Transform цели локального игрока для Cinemachine.")]
        private Transform localPlayerTarget;

        [SerializeField]
        [Tooltip("Обычная presentation-цель локального игрока, копируемая в camera anchor вне replay.")]
        private Transform liveLocalPlayerTarget;

        [SerializeField]
        [Tooltip("Стабильный Transform выбранного replay-актора для Cinemachine.")]
        private Transform selectedActorTarget;

        [SerializeField]
        [Tooltip("Стабильный Transform геометрического центра видимых replay-акторов.")]
        private Transform battleCenterTarget;

        /// <summary>
        /// Replay views keyed by recorded actor id. An entry may hold a destroyed object, which
        /// ApplyActorSamples treats as missing and recreates.
        /// </summary>
        private readonly Dictionary<int, GameObject> views = new();
        /// <summary>
        /// Scratch collections reused every frame so that stale-view and stale-laser detection does
        /// not allocate. They are only meaningful during the call that fills them.
        /// </summary>
        private readonly HashSet<int> visibleActorIds = new();
        private readonly List<int> staleActorIds = new();
        private readonly List<ActiveVfx> activeVfx = new();
        private readonly Dictionary<int, ContinuousLaserVfxView> laserViews = new();
        private readonly HashSet<int> observedLaserIds = new();
        private readonly List<int> staleLaserIds = new();
        private readonly PresentationReplayPlaybackClock playbackClock = new();
        private FileStream replayStream;
        private PresentationReplayReader reader;
        private PresentationReplayViewFactory viewFactory;
        /// <summary>
        /// Cursor into reader.VfxEvents: the index of the next event not yet spawned or skipped.
        /// </summary>
        private int nextVfxIndex;
        /// <summary>
        /// NaN means no replay time has been applied yet, so the next ApplyReplayTime treats the
        /// step as a jump and rebuilds VFX.
        /// </summary>
        private double lastReplayTime = double.NaN;

        public bool IsPlaybackActive => playbackClock.IsRunning;
        public bool IsPlaybackPaused => playbackClock.IsPaused;
        public double ReplayTimeSeconds => playbackClock.CurrentTimeSeconds;
        public string LoadedReplayPath { get; private set; }
        public double ReplayDurationSeconds => reader?.DurationSeconds ?? 0d;
        public bool HasReplayAvailable => PresentationReplayPaths.TryResolve(replayFileName, out _);
        public bool CanStartPlayback => !IsPlaybackActive && HasReplayAvailable && !HasActiveNetworkSession();

        /// <summary>
        /// Loads the resolved recording and starts playback; refused while a
        /// network session is active.
        /// </summary>
        public bool TryStartPlayback()
        {
            if (IsPlaybackActive)
                return false;
            if (HasActiveNetworkSession())
            {
                Debug.LogError("Presentation replay нельзя воспроизводить поверх активного сетевого матча. " +
                               "Остановите Play Mode, запустите его снова без Host/Connect и нажмите F8.", this);
                return false;
            }
            if (!PresentationReplayPaths.TryResolve(replayFileName, out string path) || !TryLoad(path))
                return false;

            // Resetting to NaN makes the first ApplyReplayTime rebuild VFX with pre-roll instead
            // of spawning from a stale time.
            lastReplayTime = double.NaN;
            playbackClock.Start(replayStartSeconds, reader.DurationSeconds);
            ApplyReplayTime(playbackClock.CurrentTimeSeconds);
            // The clock may already report paused after Start, so VFX and lasers are synced to its
            // state rather than assumed to be running.
            SetVfxPaused(playbackClock.IsPaused);
            SetLasersPaused(playbackClock.IsPaused);
            Debug.Log($"Presentation replay запущен: {LoadedReplayPath}; " +
                      $"time={playbackClock.CurrentTimeSeconds:F2}s.", this);
            return true;
        }

        /// <summary>Pauses or resumes the existing playback cursor; stopped playback is ignored.</summary>
        public bool TogglePause()
        {
            if (!playbackClock.TogglePause())
                return false;

            SetVfxPaused(playbackClock.IsPaused);
            SetLasersPaused(playbackClock.IsPaused);
            Debug.Log(playbackClock.IsPaused
                ? $"Presentation replay на паузе: {playbackClock.CurrentTimeSeconds:F2}s."
                : $"Presentation replay продолжен: {playbackClock.CurrentTimeSeconds:F2}s.", this);
            return true;
        }

        /// <summary>
        /// Scrubbing is deliberately allowed only while paused. Backward
        /// replay-time jumps also rebuild one-shot VFX from real recorded times.
        /// </summary>
        public bool TrySeek(double replayTimeSeconds)
        {
            // Seeking is refused unless playback is active and paused, or if the clock rejects the
            // target time.
            if (!IsPlaybackActive || !IsPlaybackPaused || reader == null ||
                !playbackClock.Seek(replayTimeSeconds, reader.DurationSeconds))
                return false;

            ApplyReplayTime(playbackClock.CurrentTimeSeconds);
            // Effects spawned or rebuilt by the seek are paused so the scene stays frozen at the
            // new cursor.
            SetVfxPaused(true);
            SetLasersPaused(true);
            return true;
        }

        public void StopPlayback()
        {
            // Captured before Stop so the log line appears only when something was actually
            // playing. The reader is kept, so restarting with the same file skips reloading.
            bool wasRunning = playbackClock.IsRunning;
            playbackClock.Stop();
            ClearViews();
            ClearVfx();
            ClearLasers();
            lastReplayTime = double.NaN;
            if (wasRunning)
                Debug.Log("Presentation replay остановлен.", this);
        }

        /// <summary>
        /// DefaultExecutionOrder(-50) makes this LateUpdate run before scripts at the default order
        /// 0, so camera anchors are already placed when those scripts read them.
        /// </summary>
        private void LateUpdate()
        {
            if (!IsPlaybackActive)
            {
                UpdateLiveCameraTargets();
                return;
            }
            if (reader == null)
                return;

            bool wasPaused = playbackClock.IsPaused;
            // Unscaled delta keeps replay speed independent of Time.timeScale; playbackSpeed
            // scales the step inside the clock.
            playbackClock.Advance(Time.unscaledDeltaTime, playbackSpeed, reader.DurationSeconds);
            ApplyReplayTime(playbackClock.CurrentTimeSeconds);
            // Only the running-to-paused transition during Advance is handled here; resuming
            // happens only through TogglePause.
            if (!wasPaused && playbackClock.IsPaused)
            {
                SetVfxPaused(true);
                SetLasersPaused(true);
            }
        }

        /// <summary>
        /// Outside replay, all three camera anchors copy the live player's pose, so a camera
        /// following any of them tracks the live player.
        /// </summary>
        private void UpdateLiveCameraTargets()
        {
            if (liveLocalPlayerTarget == null)
                return;
            if (localPlayerTarget != null)
                localPlayerTarget.SetPositionAndRotation(liveLocalPlayerTarget.position,
                    liveLocalPlayerTarget.rotation);
            if (selectedActorTarget != null)
                selectedActorTarget.SetPositionAndRotation(liveLocalPlayerTarget.position,
                    liveLocalPlayerTarget.rotation);
            if (battleCenterTarget != null)
                battleCenterTarget.SetPositionAndRotation(liveLocalPlayerTarget.position,
                    liveLocalPlayerTarget.rotation);
        }

        private bool TryLoad(string path)
        {
            // The open reader is reused when the path matches case-insensitively, so repeated
            // starts on the same file do not rescan it.
            if (reader != null && string.Equals(LoadedReplayPath, path,
                    StringComparison.OrdinalIgnoreCase))
                return true;

            ReleaseReader();
            try
            {
                // FileShare.ReadWrite allows opening a file that another handle still has open for
                // writing. RandomAccess suits the back-and-forth seeks that frame reads perform.
                replayStream = new FileStream(path, FileMode.Open, FileAccess.Read,
                    FileShare.ReadWrite, 65_536, FileOptions.RandomAccess);
                reader = new PresentationReplayReader(replayStream);
                LoadedReplayPath = path;
                // The factory is rebuilt on each load with the current catalog and palette.
                viewFactory = new PresentationReplayViewFactory(catalog, teamPresentation);
                LogActorIndex();
                return true;
            }
            catch (Exception exception)
            {
                // The reader constructor throws on bad headers or records, so a failed load closes
                // the stream and leaves no reader or path behind.
                ReleaseReader();
                Debug.LogException(exception, this);
                return false;
            }
        }

        private void ApplyReplayTime(double replayTime)
        {
            // Returns early when the recording has no frames; in that case views, lasers and VFX
            // are left as they were.
            if (!reader.TryReadFramePair(replayTime, out PresentationReplayFrame before,
                    out PresentationReplayFrame after))
                return;

            var actors = PresentationReplaySampling.Interpolate(before, after, replayTime);
            // Going back in time, or forward by more than 0.5 s, counts as a jump. Example: last
            // 10.00 s and now 10.02 s gives a normal step with a 0.02 s feedback delta; last 10.00
            // s and now 10.60 s, or now 9.90 s, is a jump.
            bool jumpedBackward = double.IsNaN(lastReplayTime) ||
                                  replayTime < lastReplayTime ||
                                  replayTime - lastReplayTime > 0.5d;
            // On a jump, ship feedback views receive a fixed 60 s delta instead of the real step.
            float feedbackDelta = jumpedBackward
                ? 60f
                : (float)Math.Max(0d, replayTime - lastReplayTime);

            ApplyActorSamples(actors, feedbackDelta);
            // Fraction of the way between the bracketing frames. Example: before at 2.0 s, after
            // at 2.5 s, cursor 2.1 s gives 0.2. When both are the same frame, the alpha is 1.
            float interpolationAlpha = after.TimeSeconds <= before.TimeSeconds
                ? 1f
                : Mathf.Clamp01((float)((replayTime - before.TimeSeconds) /
                                        (after.TimeSeconds - before.TimeSeconds)));
            var lasers = PresentationReplaySampling.InterpolateLasers(before.LaserSamples,
                after.LaserSamples, interpolationAlpha);
            ApplyLaserSamples(lasers, (float)replayTime);
            // A jump discards all effects and respawns them from recorded times. A normal step
            // spawns only events in (lastReplayTime, replayTime] and drops old ones.
            if (jumpedBackward)
                RebuildVfx(replayTime);
            else
            {
                SpawnVfxRange(lastReplayTime, replayTime);
                RemoveExpiredVfx(replayTime);
            }
            lastReplayTime = replayTime;
        }

        /// <summary>
        /// Poses one view per recorded actor that passes the visibility test, creates missing views
        /// lazily, and destroys views for actors that are absent or culled this frame.
        /// </summary>
        private void ApplyActorSamples(IReadOnlyList<PresentationReplayActorSample> samples,
            float feedbackDeltaSeconds)
        {
            visibleActorIds.Clear();
            Vector3 battleCenter = Vector3.zero;
            int localActorId = 0;
            for (int i = 0; i < samples.Count; i++)
            {
                PresentationReplayActorSample sample = samples[i];
                // The battle center sums every sample, including actors later culled or without a
                // definition.
                battleCenter += sample.Position;
                if (reader.ActorDefinitions.TryGetValue(sample.ActorId, out PresentationReplayActorDefinition definition) &&
                    definition.IsLocalPlayer)
                    localActorId = sample.ActorId;
            }
            UpdateCameraTargets(samples, localActorId, battleCenter);
            // The main camera is cached into the field the first time the serialized camera is
            // missing.
            playbackCamera = playbackCamera != null ? playbackCamera : Camera.main;
            for (int i = 0; i < samples.Count; i++)
            {
                PresentationReplayActorSample sample = samples[i];
                if (!reader.ActorDefinitions.TryGetValue(sample.ActorId, out PresentationReplayActorDefinition definition))
                    continue;

                // Without any camera the actor is treated as being at the viewport center, one
                // unit in front.
                Vector3 viewport = playbackCamera != null ? playbackCamera.WorldToViewportPoint(sample.Position) : new Vector3(.5f, .5f, 1f);
                if (!PresentationReplayVisibility.ShouldCreateView(definition.Kind, viewport))
                    continue;

                if (!views.TryGetValue(sample.ActorId, out GameObject view) || view == null)
                {
                    view = viewFactory.Create(definition);
                    // The factory may return null, for example for an unknown definition. Such
                    // actors then get no view and are not added to visibleActorIds.
                    if (view == null)
                        continue;
                    views[sample.ActorId] = view;
                }

                PresentationTransform.ApplyWorldPosePreservingDepth(view.transform, sample.Position, sample.Rotation);
                if (definition.Kind == PresentationReplayActorKind.Ship &&
                    view.TryGetComponent(out ShipEngineFeedbackView feedbackView))
                {
                    ShipThrustState feedbackStates = new()
                    {
                        Linear = sample.LinearThrust,
                        Angular = sample.AngularThrust
                    };
                    // Only ship views with a ShipEngineFeedbackView receive thrust; other kinds
                    // are only posed.
                    feedbackView.UpdateFeedback(in feedbackStates, feedbackDeltaSeconds);
                }
                visibleActorIds.Add(sample.ActorId);
            }
            ReleaseStaleViews();
        }

        private void UpdateCameraTargets(IReadOnlyList<PresentationReplayActorSample> samples,
            int localActorId, Vector3 battleCenter)
        {
            if (samples.Count > 0 && battleCenterTarget != null)
                battleCenterTarget.position = battleCenter / samples.Count;
            // A positive selectedActorId overrides the local player. If no sample has the desired
            // id, the selected anchor keeps its previous pose.
            int desiredActorId = selectedActorId > 0 ? selectedActorId : localActorId;
            for (int i = 0; i < samples.Count; i++)
            {
                PresentationReplayActorSample sample = samples[i];
                if (sample.ActorId == localActorId && localPlayerTarget != null)
                    localPlayerTarget.SetPositionAndRotation(sample.Position, sample.Rotation);
                if (sample.ActorId == desiredActorId && selectedActorTarget != null)
                    selectedActorTarget.SetPositionAndRotation(sample.Position, sample.Rotation);
            }
        }

        private void ApplyLaserSamples(IReadOnlyList<PresentationReplayLaserSample> samples,
            float replayTimeSeconds)
        {
            observedLaserIds.Clear();
            for (int index = 0; index < samples.Count; index++)
            {
                PresentationReplayLaserSample sample = samples[index];
                observedLaserIds.Add(sample.LaserId);
                if (!laserViews.TryGetValue(sample.LaserId, out ContinuousLaserVfxView view))
                {
                    // A laser view is created only once its laser is firing and its id has a
                    // recorded definition. After that the view keeps receiving samples even when
                    // the laser is not firing.
                    if (!sample.IsFiring ||
                        !reader.LaserDefinitions.TryGetValue(sample.LaserId, out PresentationReplayLaserDefinition definition))
                        continue;
                    view = viewFactory.CreateLaser(definition);
                    if (view == null)
                        continue;
                    laserViews.Add(sample.LaserId, view);
                    // A new view starts in the clock's pause state, because SetLasersPaused only
                    // reaches views that already existed.
                    view.SetPaused(playbackClock.IsPaused);
                }
                view.Apply(sample, replayTimeSeconds);
            }

            // Stale ids are collected first because removing from laserViews while enumerating its
            // keys would throw. A laser missing from this frame's samples is destroyed.
            staleLaserIds.Clear();
            foreach (int laserId in laserViews.Keys)
                if (!observedLaserIds.Contains(laserId))
                    staleLaserIds.Add(laserId);
            for (int index = 0; index < staleLaserIds.Count; index++)
            {
                int laserId = staleLaserIds[index];
                laserViews[laserId].Destroy();
                laserViews.Remove(laserId);
            }
        }

        /// <summary>
        /// Respawns every effect whose event lies within the pre-roll window before the cursor.
        /// Example: cursor 10 s and pre-roll 2 s gives a start of 8 s. An event at 8 s is included,
        /// and an event at 9 s is simulated 1 s ahead.
        /// </summary>
        private void RebuildVfx(double replayTime)
        {
            ClearVfx();
            // A negative pre-roll is treated as zero, and the window never starts before 0 s.
            double start = Math.Max(0d, replayTime - Math.Max(0f, vfxPreRollSeconds));
            nextVfxIndex = FindFirstVfxAfter(start);
            SpawnVfxRange(start, replayTime, includeStart: true);
        }

        /// <summary>
        /// Walks the sorted event list from nextVfxIndex. The cursor only moves forward, so each
        /// event is consumed once until RebuildVfx resets it. Events before the range are consumed
        /// without spawning.
        /// </summary>
        private void SpawnVfxRange(double fromExclusive, double toInclusive, bool includeStart = false)
        {
            IReadOnlyList<PresentationReplayVfxEvent> events = reader.VfxEvents;
            while (nextVfxIndex < events.Count && events[nextVfxIndex].TimeSeconds <= toInclusive)
            {
                PresentationReplayVfxEvent vfxEvent = events[nextVfxIndex];
                nextVfxIndex++;
                // Normally the lower bound is exclusive so an event spawned last step is not
                // spawned twice. RebuildVfx sets includeStart so an event exactly at the window
                // start is kept.
                if (vfxEvent.TimeSeconds < fromExclusive ||
                    (!includeStart && vfxEvent.TimeSeconds <= fromExclusive))
                    continue;

                GameObject instance = viewFactory.ResolveVfx(vfxEvent);
                if (instance == null)
                    continue;
                DisableAutomaticVfxLifetime(instance);
                // Time already elapsed since the event. Particles are fast-forwarded by that much
                // with restart, so an effect seen mid-way matches the cursor.
                float elapsed = (float)Math.Max(0d, toInclusive - vfxEvent.TimeSeconds);
                ParticleSystem[] particleSystems = instance.GetComponentsInChildren<ParticleSystem>(true);
                for (int i = 0; i < particleSystems.Length; i++)
                {
                    ParticleSystem.MainModule main = particleSystems[i].main;
                    // Simulation speed is forced to 1 for the fast-forward so elapsed seconds map
                    // to real seconds, then set to the clamped playback speed.
                    main.simulationSpeed = 1f;
                    if (elapsed > 0f)
                    {
                        particleSystems[i].Simulate(elapsed, true, true, true);
                        // While paused, simulated particles stay frozen at the cursor instead of
                        // being played.
                        if (!playbackClock.IsPaused)
                            particleSystems[i].Play(false);
                    }
                    main.simulationSpeed = PresentationReplaySampling.ClampPlaybackSpeed(playbackSpeed);
                }
                activeVfx.Add(new ActiveVfx(vfxEvent.TimeSeconds, instance));
            }
        }

        /// <summary>
        /// Lower-bound binary search over event times: it returns the first index whose time is at
        /// or after timeSeconds, or Count if there is none. This assumes VfxEvents is ascending by
        /// time.
        /// </summary>
        private int FindFirstVfxAfter(double timeSeconds)
        {
            IReadOnlyList<PresentationReplayVfxEvent> events = reader.VfxEvents;
            int low = 0;
            int high = events.Count;
            while (low < high)
            {
                int mid = low + ((high - low) / 2);
                if (events[mid].TimeSeconds < timeSeconds)
                    low = mid + 1;
                else
                    high = mid;
            }
            return low;
        }

        private void RemoveExpiredVfx(double replayTime)
        {
            // Effects are kept at least 2 s after their event, longer when pre-roll is larger.
            // Example: cursor 20 s and pre-roll 2 s removes events before 18 s. Entries whose
            // object was already destroyed are also removed.
            double cutoff = replayTime - Math.Max(2f, vfxPreRollSeconds);
            // Iterates backwards so RemoveAt does not shift entries still to be visited.
            for (int i = activeVfx.Count - 1; i >= 0; i--)
            {
                ActiveVfx active = activeVfx[i];
                if (active.Instance == null || active.EventTime < cutoff)
                {
                    if (active.Instance != null)
                        Destroy(active.Instance);
                    activeVfx.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Disables these components on the instance and its inactive children. Disabled behaviours
        /// get no Update callbacks, so the instance is then ended only by RemoveExpiredVfx or
        /// ClearVfx.
        /// </summary>
        private static void DisableAutomaticVfxLifetime(GameObject instance)
        {
            PresentationVfxLifetime[] lifetimes =
                instance.GetComponentsInChildren<PresentationVfxLifetime>(true);
            for (int index = 0; index < lifetimes.Length; index++)
            {
                lifetimes[index].enabled = false;
            }

            TeamVfxPoolReturn[] poolReturns =
                instance.GetComponentsInChildren<TeamVfxPoolReturn>(true);
            for (int index = 0; index < poolReturns.Length; index++)
            {
                poolReturns[index].enabled = false;
            }
        }

        /// <summary>
        /// A session counts as active only in a client world that has at least one entity with
        /// NetworkStreamInGame. The query is disposed even if the check throws.
        /// </summary>
        private bool HasActiveNetworkSession()
        {
            World clientWorld = World.DefaultGameObjectInjectionWorld;
            if (!NetworkWorldSelection.IsClientWorld(clientWorld))
                return false;

            EntityQuery query = clientWorld.EntityManager.CreateEntityQuery(
                ComponentType.ReadOnly<NetworkStreamInGame>());
            try { return !query.IsEmptyIgnoreFilter; }
            finally { query.Dispose(); }
        }

        /// <summary>
        /// Any view not marked visible this frame is destroyed and its entry removed. The ids are
        /// gathered first so the dictionary is not modified while it is being enumerated.
        /// </summary>
        private void ReleaseStaleViews()
        {
            staleActorIds.Clear();
            foreach (int actorId in views.Keys)
                if (!visibleActorIds.Contains(actorId))
                    staleActorIds.Add(actorId);
            for (int i = 0; i < staleActorIds.Count; i++)
            {
                int actorId = staleActorIds[i];
                if (views[actorId] != null)
                    Destroy(views[actorId]);
                views.Remove(actorId);
            }
        }

        private void ClearViews()
        {
            foreach (GameObject view in views.Values)
                if (view != null)
                    Destroy(view);
            views.Clear();
        }

        private void ClearVfx()
        {
            for (int i = 0; i < activeVfx.Count; i++)
                if (activeVfx[i].Instance != null)
                    Destroy(activeVfx[i].Instance);
            activeVfx.Clear();
        }

        private void ClearLasers()
        {
            foreach (ContinuousLaserVfxView view in laserViews.Values)
                view.Destroy();
            laserViews.Clear();
        }

        private void SetVfxPaused(bool isPaused)
        {
            for (int index = 0; index < activeVfx.Count; index++)
            {
                GameObject instance = activeVfx[index].Instance;
                if (instance == null)
                    continue;
                ParticleSystem[] particleSystems =
                    instance.GetComponentsInChildren<ParticleSystem>(true);
                for (int particleIndex = 0; particleIndex < particleSystems.Length; particleIndex++)
                {
                    // Pause/Play represents the frozen replay cursor without
                    // destroying or resimulating one-shot VFX.
                    ParticleSystem particleSystem = particleSystems[particleIndex];
                    if (isPaused)
                        particleSystem.Pause(true);
                    else
                        particleSystem.Play(true);
                }
            }
        }

        private void SetLasersPaused(bool isPaused)
        {
            foreach (ContinuousLaserVfxView view in laserViews.Values)
                view.SetPaused(isPaused);
        }

        /// <summary>
        /// Logs the recording's ship actors as id:team-N:definition, with :local on the local
        /// player's entry, which shows the ids usable for selectedActorId.
        /// </summary>
        private void LogActorIndex()
        {
            int localActorId = 0;
            List<string> shipTargets = new();
            foreach (PresentationReplayActorDefinition definition in reader.ActorDefinitions.Values)
            {
                if (definition.IsLocalPlayer)
                    localActorId = definition.ActorId;
                if (definition.Kind == PresentationReplayActorKind.Ship)
                    shipTargets.Add($"{definition.ActorId}:team-{definition.TeamId}:" +
                                    $"{definition.DefinitionId}" +
                                    (definition.IsLocalPlayer ? ":local" : string.Empty));
            }

            Debug.Log(
                $"Presentation replay loaded: {LoadedReplayPath}; " +
                $"duration={reader.DurationSeconds:F2}s; actors={reader.ActorDefinitions.Count}; " +
                $"localActorId={localActorId}; shipTargets=[{string.Join(", ", shipTargets)}].", this);
        }

        /// <summary>
        /// Disposing the reader also closes its stream, because it was built without leaveOpen. The
        /// stream is disposed directly only when the reader was never created.
        /// </summary>
        private void ReleaseReader()
        {
            if (reader != null)
                reader.Dispose();
            else
                replayStream?.Dispose();
            reader = null;
            replayStream = null;
            LoadedReplayPath = null;
        }

        /// <summary>
        /// Disabling stops playback but keeps the file open for a later restart. Only OnDestroy
        /// releases the reader.
        /// </summary>
        private void OnDisable() => StopPlayback();

        private void OnDestroy()
        {
            StopPlayback();
            ReleaseReader();
        }

        /// <summary>
        /// The event time drives expiry in RemoveExpiredVfx, independent of when the instance was
        /// actually spawned.
        /// </summary>
        private readonly struct ActiveVfx
        {
            public ActiveVfx(double eventTime, GameObject instance)
            {
                EventTime = eventTime;
                Instance = instance;
            }

            public double EventTime { get; }
            public GameObject Instance { get; }
        }
    }
}
