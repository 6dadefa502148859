/*
 * Holds authored haze parameters as a shared asset and writes them into a property block when
 * asked. Apply packs related scalars into four-component shader vectors: _Shape, _Motion,
 * _FogLight and _Exclusion. The shader therefore depends on the component order used there. Every
 * OnValidate increments Revision. Components that share the asset compare this counter with their
 * cached value to notice edits without subscribing to events.
 */
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Clipped low-frequency noise translated for a textured arena sheet. Values are
    /// authored visual choices; keep presets and use no random runtime variation.
    /// </summary>
    [CreateAssetMenu(menuName = "EVTATOR/Rendering/Arena Haze Profile")]
    public sealed class ArenaHazeProfile : ScriptableObject
    {
        [Header("Дымка")]
        [SerializeField]
        [Tooltip("Бесшовная Texture3D с шумом в каналах RGB; можно использовать LocalFogNoise.")]
        private Texture3D noise;

        [SerializeField]
        [ColorUsage(false)]
        [Tooltip("Цвет дымки без локальной подсветки Light2D.")]
        private Color hazeColor = new(0.24f, 0.31f, 0.37f);

        [SerializeField]
        [Range(0f, 0.6f)]
        [Tooltip("Максимальная непрозрачность слоя; больше — сильнее приглушает корабли и фон.")]
        private float opacity = 0.16f;

        [SerializeField]
        [Range(0f, 1f)]
        [Tooltip("Минимальная доля плотности в разрывах шума; 0 создаёт полностью прозрачные участки.")]
        private float minimumDensity = 0.25f;

        [SerializeField]
        [Range(0f, 0.85f)]
        [Tooltip("Порог рисунка; больше — меньше плотных участков.")]
        private float coverage = 0.25f;

        [SerializeField]
        [Range(0.01f, 1f)]
        [Tooltip("Мягкость перехода между разреженными и плотными участками в значениях шума.")]
        private float softness = 0.4f;

        [SerializeField]
        [Range(0.01f, 1f)]
        [Tooltip("Мягкость внешней границы, доля радиуса области.")]
        private float edgeSoftness = 0.25f;

        [Header("Рисунок в мировых координатах")]
        [SerializeField]
        [Range(0.001f, 0.2f)]
        [Tooltip("Периоды текстуры на мировую единицу; больше — мельче клубы. " +
                 "Размер объекта не растягивает шум.")]
        private float noiseFrequency = 0.035f;

        [SerializeField]
        [Tooltip("Скорость дрейфа по XYZ в периодах текстуры/с.")]
        private Vector3 wind = new(0.01f, 0.006f, 0.004f);

        [SerializeField]
        [Range(0f, 1f)]
        [Tooltip("Амплитуда деформации шума в периодах текстуры.")]
        private float turbulence = 0.2f;

        [SerializeField]
        [Range(0f, 5f)]
        [Tooltip("Множитель скорости дрейфа и деформации; 0 останавливает анимацию.")]
        private float animationSpeed = 1f;

        [SerializeField]
        [Tooltip("Смещение рисунка в периодах текстуры.")]
        private Vector3 noiseOffset;

        [Header("Освещение Light2D")]
        [SerializeField]
        [Range(0f, 3f)]
        [Tooltip("Сила рассеянного света из Light2D; 0 отключает реакцию на свет.")]
        private float lightStrength = 0.5f;

        [SerializeField]
        [Range(0f, 2f)]
        [Tooltip("Вычитаемый постоянный фон освещения в линейном RGB.")]
        private float lightThreshold = 0.1f;

        [SerializeField]
        [Range(0f, 4f)]
        [Tooltip("Предел добавленного света в линейном RGB; ограничивает выбеливание, сохраняя оттенок.")]
        private float lightLimit = 0.8f;

        [SerializeField]
        [Tooltip("Вес Light2D Blend Styles 0–3 по XYZW; 0 исключает стиль. " +
                 "Источник должен освещать sorting layer дымки.")]
        private Vector4 lightBlendWeights = Vector4.one;

        [Header("Стык с центральным облаком")]
        [SerializeField]
        [Range(0f, 1f)]
        [Tooltip("Доля подавления дымки внутри назначенного Exclusion Volume; 1 полностью убирает второй слой.")]
        private float exclusionStrength = 1f;

        [SerializeField]
        [Range(0.01f, 1f)]
        [Tooltip("Мягкость стыка внутри границы центрального эллипсоида, доля его радиуса.")]
        private float exclusionSoftness = 0.3f;

        /// <summary>
        /// Not serialized, so it starts at 0 on each load; only its changes matter to readers, not
        /// its absolute value.
        /// </summary>
        public int Revision { get; private set; }

        /// <summary>
        /// Uses UnityEngine.Object's implicit bool conversion, so a missing or destroyed texture
        /// reads as false.
        /// </summary>
        public bool HasNoise => noise;

        private void OnValidate() => Revision++;

        public void Apply(MaterialPropertyBlock block)
        {
            block.SetTexture("_NoiseTex", noise);
            // The linear-space counterpart of the authored color is what reaches the block.
            block.SetColor("_HazeColor", hazeColor.linear);
            // Component order: x opacity, y minimumDensity, z coverage, w softness.
            block.SetVector("_Shape", new Vector4(opacity, minimumDensity, coverage, softness));
            // edgeSoftness travels in w of _Motion rather than in _Shape; x frequency, y
            // turbulence, z animation speed.
            block.SetVector("_Motion", new Vector4(noiseFrequency, turbulence, animationSpeed, edgeSoftness));
            // Vector3 values are widened to Vector4 with w set to 0.
            block.SetVector("_NoiseOffset", noiseOffset);
            block.SetVector("_Wind", wind);
            // w is always 0 here.
            block.SetVector("_FogLight", new Vector4(lightStrength, lightThreshold, lightLimit, 0f));
            block.SetVector("_FogLightWeights", lightBlendWeights);
            // Only x (strength) and y (softness) carry data; z and w are 0.
            block.SetVector("_Exclusion", new Vector4(exclusionStrength, exclusionSoftness, 0f, 0f));
        }
    }
}
