// Part of the Unity stand-in: UnityEngine.Timeline asset with its duration settings (see README, stubs/).
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public class TimelineAsset : PlayableAsset
    {
        public enum DurationMode
        {
            BasedOnClips = 0,
            FixedLength = 1
        }

        public DurationMode durationMode { get; set; }
        public double fixedDuration { get; set; }
    }
}
