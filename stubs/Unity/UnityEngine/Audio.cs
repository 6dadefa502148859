// Part of the Unity stand-in: audio sources keep their values and play on the audio clock; nothing is heard (see README, stubs/).
namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Linear = 1
    }

    /// <summary>The audio clock: seconds since start-up, as the DSP time runs with no device.</summary>
    public static class AudioSettings
    {
        public static double dspTime => Time.realtimeSinceStartupAsDouble;
    }

    public sealed class AudioClip : Object
    {
        /// <summary>Length in seconds (set by whoever builds the clip; no audio assets ship).</summary>
        public float length { get; internal set; }
    }

    public sealed class AudioListener : Behaviour
    {
    }

    /// <summary>A source playing its clip on the audio clock: it plays from its start time until the clip ends (or for ever when looping).</summary>
    public sealed class AudioSource : Behaviour
    {
        private bool playing;
        private double startTime;
        private double endTime = double.PositiveInfinity;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float pitch { get; set; } = 1f;
        public float volume { get; set; } = 1f;
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public int priority { get; set; } = 128;
        public float dopplerLevel { get; set; } = 1f;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        public bool isPlaying
        {
            get
            {
                if (!playing)
                {
                    return false;
                }

                double now = AudioSettings.dspTime;
                double clipEnd = loop || clip == null || pitch == 0f ? double.PositiveInfinity : startTime + clip.length / System.Math.Abs(pitch);
                if (now >= endTime || now >= clipEnd)
                {
                    playing = false;
                }

                return playing;
            }
        }

        public void Play() => PlayScheduled(AudioSettings.dspTime);

        /// <summary>Starts at the given audio-clock time.</summary>
        public void PlayScheduled(double time)
        {
            playing = clip != null;
            startTime = time;
            endTime = double.PositiveInfinity;
        }

        public void SetScheduledEndTime(double time) => endTime = time;

        public void Stop() => playing = false;

        /// <summary>A one-shot mixes into the source without changing its clip or state; nothing is heard.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
        }
    }
}
