/*
 * Computes how many resources a player loses on death and how much of that loss is passed on.
 * CalculateLoss checks its inputs and gets a fraction from CalculateLossFraction. That method
 * scales resources against the full-risk amount and hands them to CalculateLossFractionNormalized.
 * CalculateLoss then floors the product and raises it to the minimum loss. CalculateTransfer takes
 * a percentage of an already computed loss.
 */
using Unity.Mathematics;

namespace EVTATOR
{
    /// <summary>Чистая математика death-penalty, без ECS-context и authority.</summary>
    public static class PlayerDeathResourceMath
    {
        /// <summary>
        /// fraction = min(maximumLossPercent, 100) * (min(resources, FullRisk) / FullRisk) ^ exponent / 100.
        /// При exponent = 1 это линейная risk-функция. Итог не меньше minimumLoss и не больше текущих ресурсов.
        /// </summary>
        public static int CalculateLoss(
            int resources,
            float maximumLossPercent,
            int fullRiskResources,
            float lossExponent,
            int minimumLoss)
        {
            // Any non-positive or non-finite parameter, including minimumLoss, means no loss at
            // all rather than a partial one.
            if (resources <= 0
                || !math.isfinite(maximumLossPercent)
                || maximumLossPercent <= 0f
                || fullRiskResources <= 0
                || !math.isfinite(lossExponent)
                || lossExponent <= 0f
                || minimumLoss <= 0)
            {
                return 0;
            }

            double clampedFraction = CalculateLossFraction(
                resources,
                maximumLossPercent,
                fullRiskResources,
                lossExponent);
            // Example: 500 resources, 40% maximum, full risk 1000 and exponent 1 give fraction 0.2
            // and a raw loss of 100.
            int rawLoss = (int)math.floor(resources * clampedFraction);
            // The minimum loss is capped by what the player holds; for example, 3 resources with
            // minimum 5 lose all 3.
            int floorLoss = math.min(resources, minimumLoss);
            return math.clamp(math.max(rawLoss, floorLoss), 0, resources);
        }

        /// <summary>Доля потери до округления, по min(resources, FullRisk) / FullRisk.</summary>
        public static double CalculateLossFraction(
            int resources,
            float maximumLossPercent,
            int fullRiskResources,
            float lossExponent)
        {
            if (resources <= 0
                || !math.isfinite(maximumLossPercent)
                || maximumLossPercent <= 0f
                || fullRiskResources <= 0
                || !math.isfinite(lossExponent)
                || lossExponent <= 0f)
            {
                return 0d;
            }

            // Holdings above the full-risk amount count as exactly full risk, so the fraction
            // stops growing there.
            double normalized = math.min(1d, resources / (double)fullRiskResources);
            return CalculateLossFractionNormalized(
                normalized,
                maximumLossPercent,
                lossExponent);
        }

        /// <summary>
        /// Доля потери для уже нормализованных ресурсов (0..1).
        /// Процент потери ограничен 100.
        /// </summary>
        public static double CalculateLossFractionNormalized(
            double normalizedResources,
            float maximumLossPercent,
            float lossExponent)
        {
            if (!math.isfinite(normalizedResources)
                || !math.isfinite(maximumLossPercent)
                || maximumLossPercent <= 0f
                || !math.isfinite(lossExponent)
                || lossExponent <= 0f)
            {
                return 0d;
            }

            double normalized = math.clamp(normalizedResources, 0d, 1d);
            // The percent is capped at 100 and the base lies in [0, 1], so the fraction stays in
            // [0, 1]. An exponent above 1 makes small holdings lose relatively less.
            return math.min(100d, maximumLossPercent)
                * math.pow(normalized, lossExponent)
                / 100d;
        }

        public static int CalculateTransfer(int lostResources, float transferPercent)
        {
            if (lostResources <= 0
                || !math.isfinite(transferPercent)
                || transferPercent <= 0f)
            {
                return 0;
            }

            // The share is floored and capped at 100%, so the transfer never exceeds the loss; for
            // example, 7 lost at 50% transfers 3.
            return math.clamp(
                (int)math.floor(lostResources * math.min(100d, transferPercent) / 100d),
                0,
                lostResources);
        }
    }
}
