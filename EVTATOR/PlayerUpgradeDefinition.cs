/*
 * Describes one player upgrade: its number of ranks, the bonus percentage at the top rank, the
 * exponent that shapes the curve in between, and the effect it applies. Rounded bonuses for a rank
 * come from PlayerUpgradeBonusMath using these stored values. The overridden validation hook
 * rejects values outside their allowed ranges.
 */
using UnityEngine;

namespace EVTATOR
{
    [CreateAssetMenu(menuName = "EVTATOR/Gameplay/Player Upgrade Definition", fileName = "PlayerUpgradeDefinition")]
    public sealed class PlayerUpgradeDefinition : GameplayDefinition
    {
        [SerializeField, Min(1)]
        [Tooltip("Максимальный ранг улучшения.")]
        private int maximumRank = 10;
        [SerializeField, Range(0f, 100f)]
        [Tooltip("Итоговый бонус на максимальном ранге, в процентах.")]
        private float maximumBonusPercent = 50f;
        [SerializeField, Min(0.01f)]
        [Tooltip("Экспонента кривой прогрессии: значение меньше 1 усиливает ранние ранги и уменьшает отдачу поздних.")]
        private float curveExponent = 0.8f;
        [SerializeField]
        [Tooltip("Характеристика корабля или оружия, которую изменяет улучшение.")]
        private PlayerUpgradeEffect effect;

        public PlayerUpgradeEffect Effect => effect;
        public int MaximumRank => maximumRank;
        public float MaximumBonusPercent => maximumBonusPercent;
        public float CurveExponent => curveExponent;

        /// <summary>
        /// Passes the rank along with the three stored curve values. PlayerUpgradeBonusMath decides
        /// how an out-of-range rank is handled.
        /// </summary>
        public int CalculateRoundedBonusPercent(int rank)
        {
            return PlayerUpgradeBonusMath.CalculateRoundedBonusPercent(
                rank, maximumRank, maximumBonusPercent, curveExponent);
        }

        protected override bool TryValidateDefinition(out string error)
        {
            // NaN is tested explicitly because every comparison with NaN is false, so NaN would
            // slip through the range checks. The percentage range is inclusive, so 0 and 100 both
            // pass.
            if (maximumRank <= 0
                || float.IsNaN(maximumBonusPercent) || float.IsInfinity(maximumBonusPercent)
                || maximumBonusPercent < 0f || maximumBonusPercent > 100f
                || float.IsNaN(curveExponent) || float.IsInfinity(curveExponent)
                || curveExponent <= 0f)
            {
                error = name + " contains invalid upgrade values.";
                return false;
            }

            error = null;
            return true;
        }
    }
}
