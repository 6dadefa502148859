/*
 * Works out a team marker's radius from the collision radius.
 */
using UnityEngine;

namespace EVTATOR
{
    public static class TeamMarkerMath
    {
        /// <summary>
        /// A negative collision or minimum radius counts as 0, and the offset may be negative. For
        /// example, collision 1.5, offset 0.5 and minimum 3 give max(3, 2) = 3.
        /// </summary>
        public static float CalculateRadius(
            float collisionRadius,
            float radiusOffset,
            float minimumRadius)
        {
            return Mathf.Max(
                Mathf.Max(0f, minimumRadius),
                Mathf.Max(0f, collisionRadius) + radiusOffset);
        }
    }
}
