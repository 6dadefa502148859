using UnityEngine;

namespace EVTATOR
{
    /// <summary>Final prerequisite gate immediately before a networking boundary is opened.</summary>
    public static class NetworkRuntimePolicy
    {
        /// <summary>Keep an explicitly opened client session alive when its OS window loses focus.</summary>
        public static void PrepareForConnection()
        {
            // Unity stops updating an unfocused player otherwise, which would stall the network
            // tick.
            Application.runInBackground = true;
        }
    }
}
