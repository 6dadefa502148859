/*
 * Immutable beam state of one laser at one replay frame: start and end points, whether it is
 * firing and whether it touches something.
 */
using UnityEngine;

namespace EVTATOR
{
    public readonly struct PresentationReplayLaserSample
    {
        public PresentationReplayLaserSample(
            int laserId,
            Vector3 start,
            Vector3 end,
            bool isFiring,
            bool hasContact)
        {
            LaserId = laserId;
            Start = start;
            End = end;
            IsFiring = isFiring;
            HasContact = hasContact;
        }

        public int LaserId { get; }
        public Vector3 Start { get; }
        public Vector3 End { get; }
        public bool IsFiring { get; }
        public bool HasContact { get; }
    }
}
