namespace EVTATOR
{
    /// <summary>
    /// Folds one frame of observations into deployment smoke evidence.
    /// </summary>
    public static class DeploymentSmokeProofEvaluator
    {
        /// <summary>
        /// The ship must move at least this far from its spawn position to count as movement.
        /// </summary>
        public const float MinimumMovementDistance = 1f;

        /// <summary>
        /// Evidence only accumulates; a flag once set stays set.
        /// </summary>
        public static DeploymentSmokeEvidence Observe(
            DeploymentSmokeEvidence evidence,
            bool shipAcquired,
            float movedDistanceSquared,
            bool fired,
            int initialResources,
            int currentResources)
        {
            if (shipAcquired)
                evidence |= DeploymentSmokeEvidence.ShipAcquired;
            if (movedDistanceSquared >= MinimumMovementDistance * MinimumMovementDistance)
                evidence |= DeploymentSmokeEvidence.MovementObserved;
            if (fired)
                evidence |= DeploymentSmokeEvidence.FireObserved;
            if (currentResources > initialResources)
                evidence |= DeploymentSmokeEvidence.PickupCollected;
            return evidence;
        }

        public static bool IsComplete(DeploymentSmokeEvidence evidence)
        {
            return (evidence & DeploymentSmokeEvidence.Required) == DeploymentSmokeEvidence.Required;
        }
    }
}
