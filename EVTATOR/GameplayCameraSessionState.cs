using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Keeps the logical camera zoom independent of one loaded scene object across arena/menu reloads.
    /// </summary>
    public static class GameplayCameraSessionState
    {
        /// <summary>
        /// Static, so the value outlives scene objects and reloads; it stays within 0..1 through
        /// the setter.
        /// </summary>
        private static float normalizedZoom;

        public static float NormalizedZoom
        {
            get => normalizedZoom;
            set => normalizedZoom = Mathf.Clamp01(value);
        }
    }
}
