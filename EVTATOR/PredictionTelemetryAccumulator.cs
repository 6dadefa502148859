/*
 * Accumulates prediction telemetry as running totals and maxima instead of storing samples.
 * RecordFrame folds in each frame's predicted tick count, round-trip time and jitter. RecordError
 * raises per-metric maxima for position, rotation and velocity error, chosen by a substring of the
 * metric name. Because this is a struct, calls on a copy do not update the original.
 */
namespace EVTATOR
{
    using Unity.Mathematics;

    /// <summary>
    /// Tracks bounded, summary-only prediction telemetry without retaining raw samples.
    /// </summary>
    public struct PredictionTelemetryAccumulator
    {
        /// <summary>
        /// A long gives the tick sum more headroom than an int when many frames are summed.
        /// </summary>
        private long predictedTickTotal;
        private double rttTotalMilliseconds;

        public int SampleCount { get; private set; }

        public int ReplayFrameCount { get; private set; }

        public int MaximumPredictedTicks { get; private set; }

        public float MaximumRttMilliseconds { get; private set; }

        public float MaximumJitterMilliseconds { get; private set; }

        public float MaximumPositionError { get; private set; }

        public float MaximumRotationError { get; private set; }

        public float MaximumVelocityError { get; private set; }

        public float AveragePredictedTicks =>
            SampleCount == 0 ? 0f : (float)predictedTickTotal / SampleCount;

        public float AverageRttMilliseconds =>
            SampleCount == 0 ? 0f : (float)(rttTotalMilliseconds / SampleCount);

        public void RecordFrame(int predictedTicks, float rttMilliseconds, float jitterMilliseconds)
        {
            // Negative inputs are clamped to zero before they reach the totals or maxima.
            int nonNegativeTicks = math.max(0, predictedTicks);
            float nonNegativeRtt = math.max(0f, rttMilliseconds);
            float nonNegativeJitter = math.max(0f, jitterMilliseconds);
            SampleCount++;
            predictedTickTotal += nonNegativeTicks;
            rttTotalMilliseconds += nonNegativeRtt;
            MaximumPredictedTicks = math.max(MaximumPredictedTicks, nonNegativeTicks);
            MaximumRttMilliseconds = math.max(MaximumRttMilliseconds, nonNegativeRtt);
            MaximumJitterMilliseconds = math.max(MaximumJitterMilliseconds, nonNegativeJitter);
            // A frame predicting more than one tick counts as a replay frame. Example: ticks 1, 3
            // and 2 give a ReplayFrameCount of 2 and an AveragePredictedTicks of 2.
            if (nonNegativeTicks > 1)
            {
                ReplayFrameCount++;
            }
        }

        public void RecordError(string metricName, float error)
        {
            if (string.IsNullOrEmpty(metricName))
            {
                return;
            }
            float absolute = math.abs(error);
            // Case-insensitive substring checks are tried in order and the first match wins; names
            // matching none are ignored, and errors are stored as absolute values.
            if (metricName.IndexOf("LocalTransform.Position", System.StringComparison.OrdinalIgnoreCase) >= 0)
            {
                MaximumPositionError = math.max(MaximumPositionError, absolute);
            }
            else if (metricName.IndexOf("LocalTransform.Rotation", System.StringComparison.OrdinalIgnoreCase) >= 0)
            {
                MaximumRotationError = math.max(MaximumRotationError, absolute);
            }
            else if (metricName.IndexOf("PhysicsVelocity.Linear", System.StringComparison.OrdinalIgnoreCase) >= 0)
            {
                MaximumVelocityError = math.max(MaximumVelocityError, absolute);
            }
        }
    }
}
