/*
 * Configures one sound cue as a Unity asset: the mixer group it plays through, whether it plays as
 * a one-shot or as a loop with optional start and stop clips, 3D falloff, random volume and pitch
 * ranges, and limits on how often and how many instances may play. Read-only properties expose the
 * authored fields. SpatialBlend is the one derived value and reads as 0 whenever spatial is off.
 * SelectOneShotClip maps any integer sequence onto the clip array, and TryValidateDefinition
 * checks the mixer group, playback resources, numeric ranges and one-shot clip entries in that
 * order, reporting the first failure.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

namespace EVTATOR
{
    [CreateAssetMenu(menuName = "EVTATOR/Gameplay/Audio Cue Definition", fileName = "AudioCueDefinition")]
    public sealed class AudioCueDefinition : GameplayDefinition
    {
        [Header("Routing")]
        [SerializeField, Tooltip("Группа AudioMixer, в которую будет отправлен сигнал; без неё cue не должен использоваться.")] private AudioMixerGroup outputMixerGroup;
        [SerializeField, Tooltip("Режим воспроизведения cue: one-shot, непрерывная петля или старт-петля-стоп.")] private AudioPlaybackKind playbackKind;
        [SerializeField, Tooltip("Разрешает намеренно пустой OneShot cue как беззвучный placeholder. Не включайте для cue, где отсутствие клипа является ошибкой контента.")] private bool allowSilentPlaceholder;

        [Header("Clips")]
        [SerializeField, Tooltip("Набор one-shot клипов; используется только режимом OneShot, пустой массив делает cue невалидным.")] private AudioClip[] oneShotClips;
        [SerializeField, Tooltip("Необязательный клип старта перед петлёй; полезен для прогрева двигателя или ambience-входа.")] private AudioClip startClip;
        [SerializeField, Tooltip("Основной зацикленный клип; обязателен для режимов Loop и StartLoopStop.")] private AudioClip loopClip;
        [SerializeField, Tooltip("Необязательный клип остановки после петли; помогает мягко завершать длительный звук.")] private AudioClip stopClip;
        [SerializeField, Range(0f, 1f), Tooltip("Доля длительности переходного клипа, на которую соседние start/loop/stop клипы перекрываются. 0 отключает перекрытие, 0,3 обычно убирает слышимую паузу без сильного удвоения сигнала.")] private float transitionOverlap = 0.3f;

        [Header("Spatial")]
        [SerializeField, Tooltip("Включает 3D-затухание по расстоянию; выключение оставляет звук одинаково громким вне зависимости от позиции.")] private bool spatial = true;
        [SerializeField, Range(0f, 1f), Tooltip("Доля пространственного позиционирования: 0 оставляет звук по центру, 1 полностью переводит его в направление источника. Для мягкого направления используйте промежуточное значение.")] private float spatialBlend = 0.65f;
        [SerializeField, Min(0f), Tooltip("Минимальная дистанция затухания в мировых единицах; при 3D-звуке должна быть больше нуля.")] private float minDistance = 1f;
        [SerializeField, Min(0f), Tooltip("Максимальная дистанция затухания в мировых единицах; при 3D-звуке должна быть больше минимальной.")] private float maxDistance = 25f;

        [Header("Variation")]
        [SerializeField, Min(0f), Tooltip("Минимальный множитель громкости; задаёт нижнюю границу рандомизации амплитуды. Значение выше 1 усиливает one-shot cue и может вызвать клиппинг.")] private float minVolume = 1f;
        [SerializeField, Min(0f), Tooltip("Максимальный множитель громкости; задаёт верхнюю границу рандомизации амплитуды. Значение выше 1 усиливает one-shot cue и может вызвать клиппинг.")] private float maxVolume = 1f;
        [SerializeField, Range(-3f, 3f), Tooltip("Минимальный множитель pitch; отрицательные значения инвертируют клип и требуют осознанного использования.")] private float minPitch = 1f;
        [SerializeField, Range(-3f, 3f), Tooltip("Максимальный множитель pitch; большой диапазон заметно меняет высоту и длительность звучания.")] private float maxPitch = 1f;

        [Header("Scheduling")]
        [SerializeField, Range(0f, 100f), Tooltip("Приоритет cue от 0 до 100; большее значение означает, что звук важнее при конкуренции за голоса.")] private int priority = 50;
        [SerializeField, Min(0f), Tooltip("Минимальная пауза между успешными запусками cue в секундах; помогает не заспамить повторяющийся звук.")] private float cooldownSeconds;
        [SerializeField, Min(1), Tooltip("Максимум одновременно активных экземпляров cue во всей сцене; 1 полностью запрещает наслаивание.")] private int maxConcurrent = 1;
        [SerializeField, Min(1), Tooltip("Максимум одновременно активных экземпляров cue на одном эмиттере; ограничивает локальный спам.")] private int maxPerEmitter = 1;
        [SerializeField, Tooltip("Политика поведения при переполнении лимитов: отклонить новый запуск или вытеснить менее важный.")] private AudioCueOverflowPolicy overflowPolicy;

        public AudioMixerGroup OutputMixerGroup => outputMixerGroup;
        public AudioPlaybackKind PlaybackKind => playbackKind;
        public bool AllowSilentPlaceholder => allowSilentPlaceholder;
        public AudioClip[] OneShotClips => oneShotClips;
        public AudioClip StartClip => startClip;
        public AudioClip LoopClip => loopClip;
        public AudioClip StopClip => stopClip;
        public float TransitionOverlap => transitionOverlap;
        public bool IsSpatial => spatial;
        /// <summary>
        /// Returning 0 when spatial is off gives callers a fully 2D blend without checking
        /// IsSpatial, while the authored blend is kept for when spatial is switched back on.
        /// </summary>
        public float SpatialBlend => spatial ? spatialBlend : 0f;
        public float MinDistance => minDistance;
        public float MaxDistance => maxDistance;
        public float MinVolume => minVolume;
        public float MaxVolume => maxVolume;
        public float MinPitch => minPitch;
        public float MaxPitch => maxPitch;
        public int Priority => priority;
        public float CooldownSeconds => cooldownSeconds;
        public int MaxConcurrent => maxConcurrent;
        public int MaxPerEmitter => maxPerEmitter;
        public AudioCueOverflowPolicy OverflowPolicy => overflowPolicy;

        /// <summary>
        /// Picks a clip by wrapping sequence into the array. With 3 clips, sequence 7 gives index
        /// 1, and sequence -1 gives -1 % 3 = -1, shifted to 2. A null or empty array returns null,
        /// which is the silent placeholder case that validation can allow for OneShot cues.
        /// </summary>
        public AudioClip SelectOneShotClip(int sequence)
        {
            if (oneShotClips == null || oneShotClips.Length == 0)
                return null;

            int index = sequence % oneShotClips.Length;
            // The C# remainder keeps the sign of the dividend, so a negative sequence produces a
            // negative index that has to be shifted back into range.
            if (index < 0)
                index += oneShotClips.Length;
            return oneShotClips[index];
        }

        /// <summary>
        /// Each step assumes the earlier ones passed, and only the first problem is reported; for
        /// example, ValidateClipArray is skipped by short-circuit evaluation once ValidateRanges
        /// fails.
        /// </summary>
        protected override bool TryValidateDefinition(out string error)
        {
            if (outputMixerGroup == null)
            {
                error = $"{name} requires an output mixer group.";
                return false;
            }

            if (!ValidatePlaybackResources(out error))
                return false;

            // The clip array check runs for every playback kind, so a Loop cue that still has a
            // null entry in oneShotClips fails.
            if (!ValidateRanges(out error) ||
                !ValidateClipArray(oneShotClips, nameof(OneShotClips), out error))
                return false;

            error = null;
            return true;
        }

        /// <summary>
        /// Checks that the clips required by the selected playback kind exist. startClip and
        /// stopClip are never required, even for StartLoopStop.
        /// </summary>
        private bool ValidatePlaybackResources(out string error)
        {
            switch (playbackKind)
            {
                case AudioPlaybackKind.OneShot:
                    // A null or empty one-shot list is accepted only when allowSilentPlaceholder
                    // is set.
                    if ((oneShotClips == null || oneShotClips.Length == 0) && !allowSilentPlaceholder)
                    {
                        error = $"{name} requires at least one one-shot clip for {nameof(AudioPlaybackKind.OneShot)} playback.";
                        return false;
                    }
                    break;
                case AudioPlaybackKind.Loop:
                case AudioPlaybackKind.StartLoopStop:
                    if (loopClip == null)
                    {
                        error = $"{name} requires a loop clip for {playbackKind} playback.";
                        return false;
                    }
                    break;
                // Catches values outside the named kinds, such as an integer cast to the enum or
                // stored in serialized data that matches no member.
                default:
                    error = $"{name} contains an unknown playback kind.";
                    return false;
            }

            error = null;
            return true;
        }

        private bool ValidateRanges(out string error)
        {
            // The finite checks come first because NaN compares false against every bound, so the
            // range tests below would otherwise let it pass.
            if (!IsFinite(minDistance) || !IsFinite(maxDistance) || !IsFinite(spatialBlend) ||
                !IsFinite(minVolume) || !IsFinite(maxVolume) || !IsFinite(minPitch) || !IsFinite(maxPitch) ||
                !IsFinite(cooldownSeconds) || !IsFinite(transitionOverlap))
            {
                error = $"{name} contains non-finite audio settings.";
                return false;
            }

            // Non-spatial cues only need 0 <= min <= max, so min 1 with max 1 passes. Spatial cues
            // also need min above 0 and max strictly greater, so the same values fail once spatial
            // is on.
            if (minDistance < 0f || maxDistance < minDistance)
            {
                error = $"{name} contains invalid distance settings.";
                return false;
            }

            if (spatial && (minDistance <= 0f || maxDistance <= minDistance))
            {
                error = $"{name} requires positive spatial distances with MaxDistance greater than MinDistance.";
                return false;
            }

            if (spatialBlend < 0f || spatialBlend > 1f)
            {
                error = $"{name} contains an invalid spatial blend.";
                return false;
            }

            if (transitionOverlap < 0f || transitionOverlap > 1f)
            {
                error = $"{name} contains an invalid transition overlap.";
                return false;
            }

            // && binds tighter than ||, so the cap of 1 on maxVolume applies only to non-OneShot
            // cues: a OneShot cue with range 0.8 to 1.5 passes, while a Loop cue with the same
            // range fails.
            if (minVolume < 0f || maxVolume < minVolume || playbackKind != AudioPlaybackKind.OneShot && maxVolume > 1f)
            {
                error = $"{name} contains invalid volume randomization.";
                return false;
            }

            // A minPitch above 3 still fails, through maxPitch < minPitch or maxPitch > 3, so
            // checking the two ends this way bounds the whole range.
            if (minPitch < -3f || maxPitch > 3f || maxPitch < minPitch)
            {
                error = $"{name} contains invalid pitch randomization.";
                return false;
            }

            // Both instance limits must be at least 1. Priority is an int even though its Range
            // attribute uses float bounds, so this check is what guarantees 0 to 100.
            if (priority < 0 || priority > 100 || cooldownSeconds < 0f || maxConcurrent < 1 || maxPerEmitter < 1)
            {
                error = $"{name} contains invalid scheduling limits.";
                return false;
            }

            error = null;
            return true;
        }

        /// <summary>
        /// A null array passes, but any null element fails with a message that names the field.
        /// </summary>
        private bool ValidateClipArray(AudioClip[] clips, string fieldName, out string error)
        {
            if (clips == null)
            {
                error = null;
                return true;
            }

            for (int i = 0; i < clips.Length; i++)
            {
                if (clips[i] == null)
                {
                    error = $"{name} contains a null clip in {fieldName}.";
                    return false;
                }
            }

            error = null;
            return true;
        }

        /// <summary>
        /// Rejects NaN and both infinities.
        /// </summary>
        private static bool IsFinite(float value) => !float.IsNaN(value) && !float.IsInfinity(value);
    }
}
