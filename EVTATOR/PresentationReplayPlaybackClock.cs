/*
 * Tracks replay playback time between 0 and the replay duration. Start begins running, Advance
 * moves time by delta times a clamped speed unless paused, and reaching the end pauses
 * automatically. TogglePause and Seek only act while running, and Stop clears both flags.
 */
using System;

namespace EVTATOR
{
    public sealed class PresentationReplayPlaybackClock
    {
        public bool IsRunning { get; private set; }
        public bool IsPaused { get; private set; }
        public double CurrentTimeSeconds { get; private set; }

        public void Start(double startTimeSeconds, double durationSeconds)
        {
            // Start time is clamped into range and playback starts paused when already at the end;
            // duration 10 with start 12 gives time 10, paused.
            CurrentTimeSeconds = Math.Clamp(startTimeSeconds, 0d, Math.Max(0d, durationSeconds));
            IsRunning = true;
            IsPaused = CurrentTimeSeconds >= durationSeconds;
        }

        public bool TogglePause()
        {
            if (!IsRunning)
            {
                return false;
            }

            IsPaused = !IsPaused;
            return true;
        }

        public bool Seek(double timeSeconds, double durationSeconds)
        {
            if (!IsRunning)
            {
                return false;
            }

            // Seeking leaves the pause state unchanged, so seeking back from the end still needs
            // TogglePause to resume.
            CurrentTimeSeconds = Math.Clamp(timeSeconds, 0d, Math.Max(0d, durationSeconds));
            return true;
        }

        public void Advance(
            double deltaTimeSeconds,
            float playbackSpeed,
            double durationSeconds)
        {
            if (!IsRunning || IsPaused)
            {
                return;
            }

            double maximumTime = Math.Max(0d, durationSeconds);
            // Speed goes through the shared sampling clamp, and negative deltas count as 0, so
            // time never runs backwards here.
            double speed = PresentationReplaySampling.ClampPlaybackSpeed(playbackSpeed);
            CurrentTimeSeconds = Math.Clamp(
                CurrentTimeSeconds + Math.Max(0d, deltaTimeSeconds) * speed,
                0d,
                maximumTime);
            // Auto-pauses at the end; resuming there without seeking back pauses again on the next
            // Advance.
            if (CurrentTimeSeconds >= maximumTime)
            {
                IsPaused = true;
            }
        }

        public void Stop()
        {
            IsRunning = false;
            IsPaused = false;
        }
    }
}
