/*
 * Catalogs the audio cues for pickups, interface confirm, error, click and hover, ambience and
 * ship collisions, together with a global voice limit. ResolveCollisionVolume maps an impact
 * strength to a volume between the collision cue's own MinVolume and MaxVolume along a power
 * curve, and returns silence below a threshold. TryValidate checks the voice limit first, then
 * each cue in declaration order through ValidateCueReference, which also runs the cue's own
 * TryValidate, and finally the collision curve settings.
 */
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Runtime-каталог ролей аудиоконтура. Значения cue задаются их ScriptableObject, чтобы код
    /// не привязывался к конкретным именам звуковых файлов.
    /// </summary>
    [CreateAssetMenu(menuName = "EVTATOR/Gameplay/Game Audio Definition", fileName = "GameAudioDefinition")]
    public sealed class GameAudioDefinition : ScriptableObject
    {
        [SerializeField, Range(1, 128)]
        [Tooltip("Глобальный лимит одновременно доступных голосов аудио; слишком малое значение начнёт агрессивно отбрасывать звуки.")]
        private int maxVoices = 32;
        [SerializeField]
        [Tooltip("Cue для подбора ресурсов или предметов; отсутствие ссылки ломает базовую аудио-обратную связь.")]
        private AudioCueDefinition pickupCue;
        [SerializeField]
        [Tooltip("Cue подтверждения UI-действия; используется для позитивной обратной связи интерфейса.")]
        private AudioCueDefinition uiConfirmCue;
        [SerializeField]
        [Tooltip("Cue ошибки UI-действия; предупреждает игрока о недопустимом или неуспешном действии.")]
        private AudioCueDefinition uiErrorCue;
        [SerializeField]
        [Tooltip("Cue обычного нажатия action-кнопки интерфейса; воспроизводится независимо от результата действия.")]
        private AudioCueDefinition uiClickCue;
        [SerializeField]
        [Tooltip("Cue наведения указателя на доступную action-кнопку интерфейса; короткий cooldown ограничивает частое переключение между кнопками.")]
        private AudioCueDefinition uiHoverCue;
        [SerializeField]
        [Tooltip("Cue фоновой ambience-петли; определяет базовую атмосферу сцены или матча.")]
        private AudioCueDefinition ambienceCue;
        [SerializeField]
        [Tooltip("Одноразовый cue удара локального корабля о другое физическое тело.")]
        private AudioCueDefinition collisionCue;
        [SerializeField, Min(0f)]
        [Tooltip("Безразмерная сила удара, ниже которой звук столкновения не воспроизводится.")]
        private float collisionMinimumImpact = 0.25f;
        [SerializeField, Min(0f)]
        [Tooltip("Безразмерная сила удара, при которой громкость collision cue достигает максимума.")]
        private float collisionFullImpact = 8f;
        [SerializeField, Min(1f)]
        [Tooltip("Степень роста громкости collision cue между слабым и сильным ударом.")]
        private float collisionVolumeExponent = 1.5f;

        public int MaxVoices => maxVoices;
        public AudioCueDefinition PickupCue => pickupCue;
        public AudioCueDefinition UiConfirmCue => uiConfirmCue;
        public AudioCueDefinition UiErrorCue => uiErrorCue;
        public AudioCueDefinition UiClickCue => uiClickCue;
        public AudioCueDefinition UiHoverCue => uiHoverCue;
        public AudioCueDefinition AmbienceCue => ambienceCue;
        public AudioCueDefinition CollisionCue => collisionCue;

        /// <summary>
        /// With the defaults 0.25 and 8 and an exponent of 1.5, impact 4.125 normalizes to (4.125 -
        /// 0.25) / 7.75 = 0.5, which curves to 0.5^1.5 ≈ 0.354. For a cue with volumes 0.2 to 1,
        /// that yields about 0.48. Impacts at or below the minimum return 0 rather than MinVolume,
        /// so weak hits are silent.
        /// </summary>
        public float ResolveCollisionVolume(float impact)
        {
            if (collisionCue == null)
                return 0f;

            // These guards repeat the validation rules at run time. Negative settings and a
            // negative impact become 0, and the full-impact point is kept at least 0.001 above the
            // minimum, so the divisor stays positive even when collisionFullImpact is authored at
            // or below the minimum. The exponent is floored at 1.
            float min = Mathf.Max(0f, collisionMinimumImpact);
            float max = Mathf.Max(min + 0.001f, collisionFullImpact);
            float normalized = Mathf.Clamp01((Mathf.Max(0f, impact) - min) / (max - min));
            if (normalized <= 0f)
                return 0f;

            float curved = Mathf.Pow(normalized, Mathf.Max(1f, collisionVolumeExponent));
            return Mathf.Lerp(collisionCue.MinVolume, collisionCue.MaxVolume, curved);
        }

        public bool TryValidate(out string error)
        {
            if (maxVoices < 1 || maxVoices > 128)
            {
                error = $"{name} requires MaxVoices in range 1..128.";
                return false;
            }

            // Short-circuiting stops at the first missing or invalid cue. Each call reassigns
            // error, so the message left describes that cue alone.
            if (!ValidateCueReference(pickupCue, nameof(PickupCue), out error) ||
                !ValidateCueReference(uiConfirmCue, nameof(UiConfirmCue), out error) ||
                !ValidateCueReference(uiErrorCue, nameof(UiErrorCue), out error) ||
                !ValidateCueReference(uiClickCue, nameof(UiClickCue), out error) ||
                !ValidateCueReference(uiHoverCue, nameof(UiHoverCue), out error) ||
                !ValidateCueReference(ambienceCue, nameof(AmbienceCue), out error) ||
                !ValidateCueReference(collisionCue, nameof(CollisionCue), out error))
            {
                return false;
            }

            // Requires finite values, a full impact strictly higher than the minimum, and an
            // exponent of at least 1. ResolveCollisionVolume guards these itself as well, so its
            // result stays defined even if this check is never run.
            if (float.IsNaN(collisionMinimumImpact) || float.IsInfinity(collisionMinimumImpact) ||
                float.IsNaN(collisionFullImpact) || float.IsInfinity(collisionFullImpact) ||
                float.IsNaN(collisionVolumeExponent) || float.IsInfinity(collisionVolumeExponent) ||
                collisionMinimumImpact < 0f || collisionFullImpact <= collisionMinimumImpact ||
                collisionVolumeExponent < 1f)
            {
                error = $"{name} contains invalid collision volume settings.";
                return false;
            }

            error = null;
            return true;
        }

        /// <summary>
        /// Wraps a cue's own validation message with this asset's name and the property name. A
        /// nested failure therefore reads, for example, as the asset requires UiHoverCue, or as has
        /// invalid UiHoverCue followed by the cue's text.
        /// </summary>
        private bool ValidateCueReference(AudioCueDefinition cue, string fieldName, out string error)
        {
            if (cue == null)
            {
                error = $"{name} requires {fieldName}.";
                return false;
            }

            if (!cue.TryValidate(out error))
            {
                error = $"{name} has invalid {fieldName}: {error}";
                return false;
            }

            error = null;
            return true;
        }
    }
}
