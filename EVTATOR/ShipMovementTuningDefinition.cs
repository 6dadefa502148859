/*
 * Holds shared tuning for movement and engine feedback. This covers strafe and reverse scaling,
 * the starting exhaust power, engine audio volume, pitch and smoothing times, and exhaust
 * smoothing times, with one curve each for audio and exhaust that maps thrust to intensity. Unlike
 * the gameplay definitions, it derives directly from ScriptableObject and has its own public
 * TryValidate. That method tests every value in one condition and, on any failure, returns a
 * single message that does not name the value that failed.
 */
using System;
using UnityEngine;

namespace EVTATOR
{
    [CreateAssetMenu(menuName = "EVTATOR/Gameplay/Ship Movement Tuning", fileName = "ShipMovementTuning")]
    public sealed class ShipMovementTuningDefinition : ScriptableObject
    {
        [Header("Simulation")]
        [SerializeField]
        [Range(0f, 1f)]
        [Tooltip("Доля ускорения и предельной скорости при боковом движении: 0 — стрейф отключён, 1 — равен движению вперёд.")]
        private float strafeEfficiency = 0.6f;

        [SerializeField]
        [Range(0f, 1f)]
        [Tooltip("Доля ускорения и предельной скорости при движении назад: 0 — задний ход отключён, 1 — равен движению вперёд.")]
        private float reverseEfficiency = 0.6f;

        [Header("Engine Feedback")]
        [SerializeField, Range(0f, 1f)]
        [Tooltip("Минимальная мощность выхлопа при начале тяги до набора скорости: 0 — сопло стартует с нуля, 1 — сразу работает на максимуме.")]
        private float exhaustInitialPower = 0.2f;

        [Header("Engine Audio")]
        [SerializeField, Range(0f, 1f)]
        [Tooltip("Громкость единственного engine loop без тяги, в долях базовой громкости cue.")]
        private float engineIdleVolume = 0.18f;

        /// <summary>
        /// Validation requires this to lie between engineIdleVolume and 1. With an idle volume of
        /// 0.18, a value of 0.4 passes and 0.1 fails.
        /// </summary>
        [SerializeField, Range(0f, 1f)]
        [Tooltip("Максимальная громкость engine loop при чистом повороте без линейной тяги, в долях базовой громкости cue. Не может быть ниже громкости холостого хода.")]
        private float engineTurnMaximumVolume = 0.4f;

        [SerializeField, Min(0.01f)]
        [Tooltip("Высота engine loop без тяги, множитель исходной высоты тона.")]
        private float engineIdlePitch = 0.85f;

        /// <summary>
        /// Validation rejects a maximum below engineIdlePitch, while equal pitches pass.
        /// </summary>
        [SerializeField, Min(0.01f)]
        [Tooltip("Максимальная высота engine loop при полной тяге, множитель исходной высоты тона.")]
        private float engineMaximumPitch = 1.15f;

        [SerializeField, Min(0.01f)]
        [Tooltip("Время нарастания звука двигателя к новой большей тяге, секунды.")]
        private float engineAttackSeconds = 0.15f;

        [SerializeField, Min(0.01f)]
        [Tooltip("Время затухания звука двигателя к новой меньшей тяге, секунды.")]
        private float engineReleaseSeconds = 0.35f;

        /// <summary>
        /// The curve starts as a straight line from (0,0) to (1,1), so thrust maps unchanged until
        /// it is edited. Validation only requires that it is not null.
        /// </summary>
        [SerializeField]
        [Tooltip("Преобразует нормализованную тягу 0..1 в интенсивность громкости и высоты звука двигателя.")]
        private AnimationCurve engineThrustCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

        [Header("Exhaust VFX")]
        [SerializeField, Min(0.01f)]
        [Tooltip("Время плавного включения выхлопа к новой большей тяге, секунды.")]
        private float exhaustAttackSeconds = 0.08f;

        [SerializeField, Min(0.01f)]
        [Tooltip("Время плавного затухания выхлопа к новой меньшей тяге, секунды.")]
        private float exhaustReleaseSeconds = 0.2f;

        [SerializeField]
        [Tooltip("Преобразует нормализованную тягу роли 0..1 в визуальную интенсивность выхлопа.")]
        private AnimationCurve exhaustThrustCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

        public float StrafeEfficiency => strafeEfficiency;
        public float ReverseEfficiency => reverseEfficiency;
        public float ExhaustInitialPower => exhaustInitialPower;
        public float EngineIdleVolume => engineIdleVolume;
        public float EngineTurnMaximumVolume => engineTurnMaximumVolume;
        public float EngineIdlePitch => engineIdlePitch;
        public float EngineMaximumPitch => engineMaximumPitch;
        public float EngineAttackSeconds => engineAttackSeconds;
        public float EngineReleaseSeconds => engineReleaseSeconds;
        public AnimationCurve EngineThrustCurve => engineThrustCurve;
        public float ExhaustAttackSeconds => exhaustAttackSeconds;
        public float ExhaustReleaseSeconds => exhaustReleaseSeconds;
        public AnimationCurve ExhaustThrustCurve => exhaustThrustCurve;

        /// <summary>
        /// The Range and Min attributes constrain only inspector edits, so every bound is rechecked
        /// here. This includes the links between idle and turn volume and between idle and maximum
        /// pitch.
        /// </summary>
        public bool TryValidate(out string error)
        {
            if (!IsFiniteRange(strafeEfficiency, 0f, 1f)
                || !IsFiniteRange(reverseEfficiency, 0f, 1f)
                || !IsFiniteRange(exhaustInitialPower, 0f, 1f)
                || !IsFiniteRange(engineIdleVolume, 0f, 1f)
                || !IsFiniteRange(engineTurnMaximumVolume, engineIdleVolume, 1f)
                || !IsFinitePositive(engineIdlePitch)
                || !IsFinitePositive(engineMaximumPitch)
                || engineMaximumPitch < engineIdlePitch
                || !IsFinitePositive(engineAttackSeconds)
                || !IsFinitePositive(engineReleaseSeconds)
                || !IsFinitePositive(exhaustAttackSeconds)
                || !IsFinitePositive(exhaustReleaseSeconds)
                || engineThrustCurve == null
                || exhaustThrustCurve == null)
            {
                error = name + " содержит недопустимую настройку движения или обратной связи двигателей.";
                return false;
            }
            error = null;
            return true;
        }

        /// <summary>
        /// Used for the pitches and the four smoothing times, each of which must be above zero.
        /// </summary>
        private static bool IsFinitePositive(float value)
        {
            return !float.IsNaN(value) && !float.IsInfinity(value) && value > 0f;
        }

        /// <summary>
        /// Both bounds are inclusive, so 0 and 1 pass the unit ranges.
        /// </summary>
        private static bool IsFiniteRange(float value, float minimum, float maximum)
        {
            return !float.IsNaN(value) && !float.IsInfinity(value)
                && value >= minimum && value <= maximum;
        }
    }
}
