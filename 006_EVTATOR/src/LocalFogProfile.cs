using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Shared art settings of a LocalFogVolume (the central cloud): the same clipped noise as
    /// ArenaHazeProfile, inside the volume's own ellipsoid, with no exclusion of its own.
    /// </summary>
    [CreateAssetMenu(menuName = "EVTATOR/Rendering/Local Fog Profile")]
    public sealed class LocalFogProfile : ScriptableObject
    {
        [Header("Облако")]
        [SerializeField]
        [Tooltip("Бесшовная Texture3D с шумом в каналах RGB.")]
        private Texture3D noise;

        [SerializeField]
        [ColorUsage(false)]
        [Tooltip("Цвет облака без локальной подсветки Light2D.")]
        private Color fogColor = new(0.24f, 0.31f, 0.37f);

        [SerializeField]
        [Range(0f, 1f)]
        [Tooltip("Максимальная непрозрачность облака.")]
        private float opacity = 0.35f;

        [SerializeField]
        [Range(0f, 1f)]
        [Tooltip("Минимальная доля плотности в разрывах шума.")]
        private float minimumDensity = 0.25f;

        [SerializeField]
        [Range(0f, 0.85f)]
        [Tooltip("Порог рисунка; больше — меньше плотных участков.")]
        private float coverage = 0.25f;

        [SerializeField]
        [Range(0.01f, 1f)]
        [Tooltip("Мягкость перехода между разреженными и плотными участками.")]
        private float softness = 0.4f;

        [SerializeField]
        [Range(0.01f, 1f)]
        [Tooltip("Мягкость границы эллипсоида, доля его радиуса.")]
        private float edgeSoftness = 0.3f;

        [Header("Рисунок в мировых координатах")]
        [SerializeField]
        [Range(0.001f, 0.2f)]
        [Tooltip("Периоды текстуры на мировую единицу.")]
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
        [Tooltip("Предел добавленного света в линейном RGB.")]
        private float lightLimit = 0.8f;

        [SerializeField]
        [Tooltip("Вес Light2D Blend Styles 0–3 по XYZW; 0 исключает стиль.")]
        private Vector4 lightBlendWeights = Vector4.one;

        /// <summary>
        /// Each inspector edit increments this, so every volume sharing the asset re-uploads.
        /// </summary>
        public int Revision { get; private set; }

        /// <summary>
        /// Unity object truthiness is false for a null or destroyed texture.
        /// </summary>
        public bool HasNoise => noise;

        private void OnValidate() => Revision++;

        /// <summary>
        /// Same property layout as ArenaHazeProfile.Apply, without the exclusion vector.
        /// </summary>
        public void Apply(MaterialPropertyBlock block)
        {
            block.SetTexture("_NoiseTex", noise);
            block.SetColor("_HazeColor", fogColor.linear);
            block.SetVector("_Shape", new Vector4(opacity, minimumDensity, coverage, softness));
            block.SetVector("_Motion", new Vector4(noiseFrequency, turbulence, animationSpeed, edgeSoftness));
            block.SetVector("_NoiseOffset", noiseOffset);
            block.SetVector("_Wind", wind);
            block.SetVector("_FogLight", new Vector4(lightStrength, lightThreshold, lightLimit, 0f));
            block.SetVector("_FogLightWeights", lightBlendWeights);
        }
    }
}
