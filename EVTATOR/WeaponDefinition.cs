/*
 * Defines weapon assets in two parts: a WeaponDefinition with mount, accuracy and a fire effect,
 * and an abstract fire-effect base with shared hit VFX, resource yield and audio cues. Validation
 * chains: the weapon checks its prefab, asks the fire effect to validate itself, then checks its
 * own numbers. The effect base checks its common fields, then the subclass's TryValidateEffect,
 * then both audio cues against the playback kinds allowed for its type.
 */
using UnityEngine;

namespace EVTATOR
{
    [CreateAssetMenu(menuName = "EVTATOR/Gameplay/Weapon Definition", fileName = "WeaponDefinition")]
    public sealed class WeaponDefinition : GameplayDefinition
    {
        [Header("Mount")]
        [SerializeField, Tooltip("Префаб оружейной установки с WeaponAuthoring.")]
        private GameObject weaponPrefab;
        /// <summary>
        /// The default of (0, 0.25) puts the muzzle a quarter unit ahead of the weapon pivot.
        /// </summary>
        [SerializeField, Tooltip("Локальное смещение точки выхода выстрела: X — вправо, Y — вперёд от pivot оружия, в мировых единицах.")]
        private Vector2 muzzleOffset = new Vector2(0f, 0.25f);
        [SerializeField, Tooltip("Тип крепления: поворотная турель или фиксированное курсовое оружие.")]
        private WeaponMountMode mountMode = WeaponMountMode.Turret;
        [SerializeField, Min(0f), Tooltip("Максимальная скорость поворота турели в градусах в секунду.")]
        private float turnSpeedDegrees = 540f;

        [Header("Accuracy")]
        [SerializeField, Range(0f, 180f), Tooltip("Максимальная случайная угловая ошибка каждого выстрела. Не влияет на направление ствола и визуальную точку прицеливания.")]
        private float aimErrorDegrees;

        [Header("Fire Effect")]
        [SerializeField, Tooltip("Описание создаваемого оружием эффекта: снаряда, лазера или другого типа огня.")]
        private WeaponFireEffectDefinition fireEffect;

        public GameObject WeaponPrefab => weaponPrefab;
        public Vector2 MuzzleOffset => muzzleOffset;
        public WeaponMountMode MountMode => mountMode;
        public float TurnSpeedDegrees => turnSpeedDegrees;
        public float AimErrorDegrees => aimErrorDegrees;
        public WeaponFireEffectDefinition FireEffect => fireEffect;

        /// <summary>
        /// Checks run in a fixed order and the first failure returns. A fire-effect failure passes
        /// that effect's own message through unchanged.
        /// </summary>
        protected override bool TryValidateDefinition(out string error)
        {
            // The prefab must exist and also carry a WeaponAuthoring component.
            if (weaponPrefab == null || weaponPrefab.GetComponent<WeaponAuthoring>() == null)
            {
                error = name + " requires a weapon prefab.";
                return false;
            }
            if (fireEffect == null)
            {
                error = name + " requires a fire effect.";
                return false;
            }
            if (!fireEffect.TryValidate(out error)) return false;
            // The Range and Min attributes only limit the inspector, so turn speed and the 0 to
            // 180 aim error bound are checked again here.
            if (turnSpeedDegrees < 0f || aimErrorDegrees < 0f || aimErrorDegrees > 180f)
            {
                error = name + " contains an invalid weapon value.";
                return false;
            }
            error = null;
            return true;
        }
    }

    public abstract class WeaponFireEffectDefinition : GameplayDefinition
    {
        [Header("Common VFX")]
        [SerializeField, InspectorName("World Space Muzzle VFX Prefab"), Tooltip("Эффект выстрела в мировом пространстве; после создания не следует за оружием. Можно оставить пустым.")]
        private GameObject muzzleVfxPrefab;
        [SerializeField, Tooltip("Эффект попадания, создаваемый в точке контакта.")]
        private GameObject hitVfxPrefab;
        /// <summary>
        /// Values below 1 fail validation, so the multiplier can raise the resource yield but never
        /// lower it.
        /// </summary>
        [SerializeField, Min(1f)] private float resourceYieldMultiplier = 1f;
        [SerializeField, Tooltip("Опциональный звук выстрела. Оставьте поле пустым для тихого эффекта; для обычного выстрела нужен OneShot, для continuous laser — Loop или StartLoopStop.")]
        private AudioCueDefinition fireAudioCue;
        [SerializeField, Tooltip("Опциональный звук попадания. Оставьте поле пустым для тихого эффекта; если звук задан, он должен использовать OneShot.")]
        private AudioCueDefinition hitAudioCue;

        public GameObject MuzzleVfxPrefab => muzzleVfxPrefab;
        public GameObject HitVfxPrefab => hitVfxPrefab;
        public AudioCueDefinition FireAudioCue => fireAudioCue;
        public AudioCueDefinition HitAudioCue => hitAudioCue;
        public float ResourceYieldMultiplier => resourceYieldMultiplier;

        /// <summary>
        /// Hit VFX is required while muzzle VFX may be empty. Subclass checks run only after the
        /// common fields pass.
        /// </summary>
        protected override bool TryValidateDefinition(out string error)
        {
            if (hitVfxPrefab == null || resourceYieldMultiplier < 1f)
            {
                error = name + " requires hit VFX and a resource multiplier of at least one.";
                return false;
            }
            if (!TryValidateEffect(out error)) return false;
            // The fire cue is checked first. If it fails, the hit cue is never checked and the
            // fire message is returned.
            if (!TryValidateFireAudioCue(out error) || !TryValidateAudioCue(hitAudioCue, "hit", out error, "OneShot")) return false;
            error = null;
            return true;
        }
        private bool TryValidateFireAudioCue(out string error)
        {
            // Continuous laser effects need a looping fire cue (Loop or StartLoopStop); every
            // other effect needs OneShot.
            return this is ContinuousLaserEffectDefinition
                ? TryValidateAudioCue(fireAudioCue, "fire", out error, "Loop", "StartLoopStop")
                : TryValidateAudioCue(fireAudioCue, "fire", out error, "OneShot");
        }
        /// <summary>
        /// A null cue passes, since cues are optional. Otherwise the cue's own validation error
        /// gets the asset name and label as a prefix. The playback kind is then compared by enum
        /// name, so a Loop cue gives "Loop" and matches the laser's list. With no match, the
        /// message lists the allowed kinds, as in "Loop or StartLoopStop".
        /// </summary>
        private bool TryValidateAudioCue(AudioCueDefinition cue, string cueLabel, out string error, params string[] validKinds)
        {
            if (cue == null) { error = null; return true; }
            if (!cue.TryValidate(out error)) { error = name + " has an invalid " + cueLabel + " audio cue: " + error; return false; }
            string cueKind = cue.PlaybackKind.ToString();
            foreach (string validKind in validKinds)
            {
                if (string.Equals(cueKind, validKind, System.StringComparison.Ordinal)) { error = null; return true; }
            }
            error = name + " requires a " + cueLabel + " audio cue with playback kind " + string.Join(" or ", validKinds) + ".";
            return false;
        }

        /// <summary>
        /// Subclasses add their effect-specific checks here; on failure they must set error.
        /// </summary>
        protected abstract bool TryValidateEffect(out string error);
    }
}
