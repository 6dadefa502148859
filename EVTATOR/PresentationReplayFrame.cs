/*
 * Replay frame at a given time holding actor and laser samples; the lists are stored as passed, so
 * changes made to them afterwards show through.
 */
using System.Collections.Generic;

namespace EVTATOR
{
    public sealed class PresentationReplayFrame
    {
        /// <summary>
        /// Frame without lasers, given a shared empty laser list rather than null.
        /// </summary>
        public PresentationReplayFrame(
            double timeSeconds,
            IReadOnlyList<PresentationReplayActorSample> samples)
            : this(timeSeconds, samples, System.Array.Empty<PresentationReplayLaserSample>())
        {
        }

        public PresentationReplayFrame(
            double timeSeconds,
            IReadOnlyList<PresentationReplayActorSample> samples,
            IReadOnlyList<PresentationReplayLaserSample> laserSamples)
        {
            TimeSeconds = timeSeconds;
            Samples = samples;
            LaserSamples = laserSamples;
        }

        public double TimeSeconds { get; }
        public IReadOnlyList<PresentationReplayActorSample> Samples { get; }
        public IReadOnlyList<PresentationReplayLaserSample> LaserSamples { get; }
    }
}
