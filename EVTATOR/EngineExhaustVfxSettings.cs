/*
 * Designer asset holding the exhaust tuning: layer weights per maneuver group, the turn deadzone,
 * the spark threshold, visibility shaping and particle multiplier ranges. CreateRuntimeTuning
 * copies everything except the ranges into an immutable EngineExhaustVfxTuning for
 * EngineExhaustVfxMath. EngineExhaust reads the ranges through the properties on every apply.
 * OnValidate keeps edited values within bounds in the editor.
 */
using UnityEngine;

namespace EVTATOR
{
    [CreateAssetMenu(fileName = "EngineExhaustVfxSettings",
        menuName = "EVTATOR/VFX/Engine Exhaust Settings")]
    public sealed class EngineExhaustVfxSettings : ScriptableObject
    {
        [SerializeField, Tooltip("Сила слоёв при движении корабля вперёд.")]
        private EngineExhaustLayerWeights forward = new EngineExhaustLayerWeights(1f, 1f, 1f);
        [SerializeField, Tooltip("Сила слоёв при движении корабля назад.")]
        private EngineExhaustLayerWeights backward = new EngineExhaustLayerWeights(0.75f, 0.65f, 0.35f);
        [SerializeField, Tooltip("Сила слоёв при боковом перемещении корабля.")]
        private EngineExhaustLayerWeights strafe = new EngineExhaustLayerWeights(0.55f, 0.35f, 0f);
        [SerializeField, Tooltip("Сила слоёв при повороте корабля.")]
        private EngineExhaustLayerWeights turn = new EngineExhaustLayerWeights(0.4f, 0.2f, 0f);

        /// <summary>
        /// Turn demand at or below this is ignored, and the rest is rescaled to 0..1.
        /// </summary>
        [SerializeField, Range(0f, 0.99f), Tooltip("Минимальная нормализованная угловая тяга, при которой включается VFX поворотных сопел; меньшие значения игнорируются.")]
        private float turnActivationThreshold = 0.1f;
        [SerializeField, Range(0f, 0.99f), Tooltip("Доля тяги, выше которой начинают появляться искры.")]
        private float sparkThreshold = 0.55f;
        /// <summary>
        /// Positive thrust never shows the core dimmer than this, while zero thrust still gives
        /// zero.
        /// </summary>
        [SerializeField, Range(0f, 1f), Tooltip("Минимальная видимая яркость ядра при ненулевой тяге.")]
        private float coreMinimumVisible = 0.22f;
        [SerializeField, Range(0f, 1f), Tooltip("Минимальная видимая яркость плазменной оболочки при ненулевой тяге.")]
        private float plumeMinimumVisible = 0.08f;
        /// <summary>
        /// Values below 1 lift weak thrust: 0.25 raised to 0.65 is about 0.41.
        /// </summary>
        [SerializeField, Min(0.01f), Tooltip("Степень нелинейного усиления слабой тяги; меньше единицы делает её заметнее.")]
        private float visibilityExponent = 0.65f;

        /// <summary>
        /// x applies at zero intensity and y at full; the result is multiplied into the authored
        /// value.
        /// </summary>
        [SerializeField, Tooltip("Множитель времени жизни частиц от слабой до максимальной тяги.")]
        private Vector2 lifetimeMultiplierRange = new Vector2(0.55f, 1.2f);
        [SerializeField, Tooltip("Множитель размера частиц от слабой до максимальной тяги.")]
        private Vector2 sizeMultiplierRange = new Vector2(0.7f, 1.2f);
        [SerializeField, Tooltip("Множитель скорости частиц от слабой до максимальной тяги.")]
        private Vector2 speedMultiplierRange = new Vector2(0.5f, 1.3f);

        public float CoreMinimumVisible => coreMinimumVisible;
        public float PlumeMinimumVisible => plumeMinimumVisible;
        public float VisibilityExponent => visibilityExponent;
        public Vector2 LifetimeMultiplierRange => lifetimeMultiplierRange;
        public Vector2 SizeMultiplierRange => sizeMultiplierRange;
        public Vector2 SpeedMultiplierRange => speedMultiplierRange;

        /// <summary>
        /// The weights are structs, so the tuning holds copies, and later edits to the asset do not
        /// change tunings already created.
        /// </summary>
        public EngineExhaustVfxTuning CreateRuntimeTuning()
        {
            return new EngineExhaustVfxTuning(forward, backward, strafe, turn,
                turnActivationThreshold, sparkThreshold,
                coreMinimumVisible, plumeMinimumVisible, visibilityExponent);
        }

        private void OnValidate()
        {
            // sparkThreshold and the minimum-visible values are not clamped here;
            // EngineExhaustVfxMath saturates them when used.
            turnActivationThreshold = Mathf.Clamp(turnActivationThreshold, 0f, 0.99f);
            visibilityExponent = Mathf.Max(0.01f, visibilityExponent);
            lifetimeMultiplierRange = ClampRange(lifetimeMultiplierRange);
            sizeMultiplierRange = ClampRange(sizeMultiplierRange);
            speedMultiplierRange = ClampRange(speedMultiplierRange);
        }

        /// <summary>
        /// Keeps x non-negative and y at least x: (0.8, 0.5) becomes (0.8, 0.8), and (-0.2, -0.5)
        /// becomes (0, 0).
        /// </summary>
        private static Vector2 ClampRange(Vector2 range)
        {
            range.x = Mathf.Max(0f, range.x);
            range.y = Mathf.Max(range.x, range.y);
            return range;
        }
    }

    /// <summary>
    /// Immutable copy of the asset's weights and thresholds that EngineExhaustVfxMath reads. Its
    /// values are stored as given and sanitised inside the math.
    /// </summary>
    public readonly struct EngineExhaustVfxTuning
    {
        public EngineExhaustVfxTuning(EngineExhaustLayerWeights forward, EngineExhaustLayerWeights backward,
            EngineExhaustLayerWeights strafe, EngineExhaustLayerWeights turn, float turnActivationThreshold,
            float sparkThreshold, float coreMinimumVisible, float plumeMinimumVisible, float visibilityExponent)
        {
            Forward = forward;
            Backward = backward;
            Strafe = strafe;
            Turn = turn;
            TurnActivationThreshold = turnActivationThreshold;
            SparkThreshold = sparkThreshold;
            CoreMinimumVisible = coreMinimumVisible;
            PlumeMinimumVisible = plumeMinimumVisible;
            VisibilityExponent = visibilityExponent;
        }

        public EngineExhaustLayerWeights Forward { get; }
        public EngineExhaustLayerWeights Backward { get; }
        public EngineExhaustLayerWeights Strafe { get; }
        public EngineExhaustLayerWeights Turn { get; }
        public float TurnActivationThreshold { get; }
        public float SparkThreshold { get; }
        public float CoreMinimumVisible { get; }
        public float PlumeMinimumVisible { get; }
        public float VisibilityExponent { get; }
    }
}
