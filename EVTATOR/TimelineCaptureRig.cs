/*
 * Lets a PlayableDirector timeline take over the camera while keeping it in step with replay
 * playback. The director's played and stopped events switch the gameplay camera follow into and
 * out of cinematic takeover. While the PresentationReplayPlayer on this object is playing,
 * LateUpdate puts the director into manual time mode and reconciles replay time with director time
 * every frame. When playback ends or the component is disabled, the director's previous update
 * mode is restored.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace EVTATOR
{
    /// <summary>
    /// Временная camera-orchestration валидированного линейного сценария. Playback
    /// замороженного replay остаётся источником facts и времени presentation; PlayableDirector
    /// только под его управлением выполнит пролёт камерой, включит её кинотейковер и
    /// воспроизведёт seek.
    /// </summary>
    public sealed class TimelineCaptureRig : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("PlayableDirector с локальным Timeline-сценарием для видеозахвата.")]
        private PlayableDirector director;
        [SerializeField]
        [Tooltip("Gameplay camera orchestration, временно блокирующий pan на время Timeline takeover.")]
        private CameraFollow2D gameplayCameraFollow;
        [SerializeField]
        [Tooltip("Постоянно активный Cinemachine Brain единственной физической камеры.")]
        private Behaviour cinematicCameraController;

        /// <summary>
        /// Set only once this component has started a takeover, so RestoreGameplayCamera never
        /// releases a takeover it did not start.
        /// </summary>
        public bool IsTimelineCameraActive { get; private set; }

        /// <summary>
        /// The !IsTimelineCameraActive term turns a repeated played event into a no-op while a
        /// takeover is running.
        /// </summary>
        public bool CanActivateTimelineCamera =>
            !IsTimelineCameraActive &&
            director != null && director.playableAsset != null &&
            gameplayCameraFollow != null && cinematicCameraController != null;
        public bool IsTimelinePlaying =>
            director != null && director.state == PlayState.Playing;

        private bool subscribed;
        private PresentationReplayPlayer replayPlayer;
        private readonly PresentationReplayTimelineSynchronizer timelineSynchronizer =
            new PresentationReplayTimelineSynchronizer();
        private DirectorUpdateMode updateModeBeforeReplaySync;
        private bool replayTimelineSyncActive;
        /// <summary>
        /// NaN forces the first duration check to run, because Mathf.Approximately returns false
        /// when compared against NaN.
        /// </summary>
        private double synchronizedReplayDuration = double.NaN;

        internal void Initialize(
            PlayableDirector captureDirector, CameraFollow2D cameraFollow,
            Behaviour cameraController)
        {
            // Unhooking the current director before replacing it keeps the handlers off the old
            // one; the subscribed flag stops OnEnable and Initialize from hooking the same
            // director twice.
            UnsubscribeFromDirector();
            director = captureDirector;
            gameplayCameraFollow = cameraFollow;
            cinematicCameraController = cameraController;
            SubscribeToDirector();
        }

        private void OnEnable()
        {
            replayPlayer = GetComponent<PresentationReplayPlayer>();
            SubscribeToDirector();
        }

        private void LateUpdate()
        {
            if (director == null || replayPlayer == null || !replayPlayer.IsPlaybackActive)
            {
                EndReplayTimelineSync();
                return;
            }

            BeginReplayTimelineSync();
            SynchronizeReplayAndTimeline();
        }

        private void SubscribeToDirector()
        {
            if (subscribed || director == null)
                return;
            director.played += HandleDirectorPlayed;
            director.stopped += HandleDirectorStopped;
            subscribed = true;
        }

        private void UnsubscribeFromDirector()
        {
            if (!subscribed || director == null)
                return;
            director.played -= HandleDirectorPlayed;
            director.stopped -= HandleDirectorStopped;
            subscribed = false;
        }

        private void HandleDirectorPlayed(PlayableDirector playedDirector)
        {
            if (playedDirector != director || !CanActivateTimelineCamera)
                return;
            gameplayCameraFollow.SetCinematicTakeover(true);
            cinematicCameraController.enabled = true;
            IsTimelineCameraActive = true;
            // Syncs at once, so the first takeover frame already shows the replay's time instead
            // of waiting for the next LateUpdate.
            if (replayTimelineSyncActive)
                SynchronizeReplayAndTimeline();
        }

        private void HandleDirectorStopped(PlayableDirector stoppedDirector)
        {
            if (stoppedDirector == director)
                RestoreGameplayCamera();
        }

        private void RestoreGameplayCamera()
        {
            if (!IsTimelineCameraActive)
                return;
            gameplayCameraFollow.SetCinematicTakeover(false);
            IsTimelineCameraActive = false;
        }

        private void BeginReplayTimelineSync()
        {
            if (replayTimelineSyncActive)
                return;
            updateModeBeforeReplaySync = director.timeUpdateMode;
            // Manual mode stops the director from advancing on its own, so its time comes only
            // from SynchronizeReplayAndTimeline.
            director.timeUpdateMode = DirectorUpdateMode.Manual;
            timelineSynchronizer.Reset();
            synchronizedReplayDuration = double.NaN;
            replayTimelineSyncActive = true;
        }

        private void SynchronizeReplayAndTimeline()
        {
            var replayDuration = replayPlayer.ReplayDurationSeconds;
            EnsureTimelineDuration(replayDuration);
            // If the synchronizer reports a seek and the replay accepts it, the replay's time
            // after the seek is used, so the director follows where the replay actually landed;
            // otherwise the director takes the resolved time.
            if (timelineSynchronizer.Resolve(
                replayPlayer.ReplayTimeSeconds, replayPlayer.IsPlaybackPaused, director.time,
                replayDuration, out var presentationTime, out _)
                    && replayPlayer.TrySeek(presentationTime))
                presentationTime = replayPlayer.ReplayTimeSeconds;
            director.time = presentationTime;
            // In manual mode, setting time alone does not apply the timeline, so Evaluate is
            // needed, but only while the timeline owns the camera.
            if (IsTimelineCameraActive)
                director.Evaluate();
        }

        private void EnsureTimelineDuration(double replayDuration)
        {
            if (!(director.playableAsset is TimelineAsset timelineAsset) ||
                Mathf.Approximately((float)synchronizedReplayDuration, (float)replayDuration))
                return;
            // Recorded even when the duration is not positive and nothing changes, so the same
            // value is not retried every frame.
            synchronizedReplayDuration = replayDuration;
            if (SetTimelineDuration(timelineAsset, replayDuration))
                director.RebuildGraph();
        }

        internal static bool SetTimelineDuration(TimelineAsset timelineAsset, double replayDuration)
        {
            if (timelineAsset == null || replayDuration <= 0)
                return false;
            // Returns true only on an actual change, so the graph is rebuilt only then; a fixed 30
            // s timeline with a 30.00005 s replay is left as it is.
            if (timelineAsset.durationMode == TimelineAsset.DurationMode.FixedLength &&
                    System.Math.Abs(timelineAsset.fixedDuration - replayDuration) < 0.0001)
                return false;
            timelineAsset.durationMode = TimelineAsset.DurationMode.FixedLength;
            timelineAsset.fixedDuration = replayDuration;
            return true;
        }

        private void EndReplayTimelineSync()
        {
            if (!replayTimelineSyncActive)
                return;
            director.timeUpdateMode = updateModeBeforeReplaySync;
            timelineSynchronizer.Reset();
            synchronizedReplayDuration = double.NaN;
            replayTimelineSyncActive = false;
        }

        private void OnDisable()
        {
            // Sync ends first, so the director gets its original update mode back before events
            // are unhooked and the gameplay camera is released.
            EndReplayTimelineSync();
            UnsubscribeFromDirector();
            RestoreGameplayCamera();
        }
    }
}
