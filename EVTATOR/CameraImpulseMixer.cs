/*
 * Mixes up to eight concurrent camera shakes into one offset and roll sample. An inspector
 * CameraImpulseProfile becomes clamped CameraImpulseSettings through ToSettings. Play stores those
 * settings in a fixed slot and returns a positive handle. Evaluate, called each frame, expires
 * finished one-shots and sums deterministic sine motion for the rest, each scaled by strength and
 * envelope. It then applies the global multiplier and clamps the result. Stop and Clear empty
 * slots, and ActiveCount tracks how many are occupied.
 */
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Сэмпл смешанного camera impulse: local-space смещение и roll-угол Cinemachine extension.
    /// </summary>
    public readonly struct CameraImpulseSample
    {
        /// <summary>Создаёт immutable-сэмпл camera shake.</summary>
        public CameraImpulseSample(Vector2 position, float rotationDegrees)
        {
            Position = position;
            RotationDegrees = rotationDegrees;
        }

        /// <summary>Позиционное смещение в мировых единицах.</summary>
        public Vector2 Position { get; }

        /// <summary>Roll-угол в градусах, clamped к лимиту поворота.</summary>
        public float RotationDegrees { get; }
    }

    /// <summary>
    /// Нормализованные настройки одиночного перспективного camera impulse.
    /// </summary>
    public readonly struct CameraImpulseSettings
    {
        /// <summary>Создаёт validated-настройки impulse без allocations per-frame.</summary>
        public CameraImpulseSettings(
            float duration,
            float frequency,
            float positionAmplitude,
            float rotationAmplitude,
            AnimationCurve envelope)
        {
            // The 0.01 floor keeps age divided by Duration in Evaluate from dividing by zero.
            Duration = Mathf.Max(0.01f, duration);
            Frequency = Mathf.Max(0f, frequency);
            PositionAmplitude = Mathf.Max(0f, positionAmplitude);
            RotationAmplitude = Mathf.Max(0f, rotationAmplitude);
            Envelope = envelope;
        }

        /// <summary>Длительность одного импульса.</summary>
        public float Duration { get; }

        /// <summary>Частота deterministic position и roll oscillation.</summary>
        public float Frequency { get; }

        /// <summary>Амплитуда смещения до глобального ограничения.</summary>
        public float PositionAmplitude { get; }

        /// <summary>Амплитуда поворота до глобального ограничения.</summary>
        public float RotationAmplitude { get; }

        /// <summary>Envelope asset; null означает линейное затухание без аллокации.</summary>
        public AnimationCurve Envelope { get; }
    }

    /// <summary>
    /// Fixed-capacity микшер одновременных impulses без GC захвата активного массива.
    /// Импульсы суммируются, а глобальный множитель применяется последним.
    /// </summary>
    public sealed class CameraImpulseMixer
    {
        /// <summary>
        /// When all eight slots are busy, Play overwrites the one with the lowest sequence.
        /// </summary>
        private const int Capacity = 8;

        private readonly ActiveImpulse[] active = new ActiveImpulse[Capacity];
        /// <summary>
        /// Handles start at 1 so callers can use 0 to mean none.
        /// </summary>
        private int nextHandle = 1;
        /// <summary>
        /// Increases with each Play; it orders slots by age and also seeds each impulse's phase.
        /// </summary>
        private int nextSequence = 1;

        /// <summary>Количество активных impulses.</summary>
        public int ActiveCount { get; private set; }

        /// <summary>
        /// Добавляет impulse в свободный слот или перезаписывает самый старый по sequence.
        /// </summary>
        public int Play(in CameraImpulseSettings settings, float strength, float startedAt, bool continuous)
        {
            // Only filling a free slot raises ActiveCount; overwriting the oldest keeps the count
            // at Capacity.
            int slot = FindAvailableSlot();
            if (slot < 0)
            {
                slot = FindOldestSlot();
            }
            else
            {
                ActiveCount++;
            }

            int handle = nextHandle;
            nextHandle++;
            // Once the counter wraps past int.MaxValue into negatives, it restarts at 1, so 0 and
            // negative handles are never returned.
            if (nextHandle <= 0)
            {
                nextHandle = 1;
            }

            active[slot] = new ActiveImpulse
            {
                IsActive = true,
                Handle = handle,
                Sequence = nextSequence,
                Settings = settings,
                Strength = Mathf.Max(0f, strength),
                StartedAt = startedAt,
                Continuous = continuous
            };
            nextSequence++;
            return handle;
        }

        /// <summary>Немедленно выключает конкретный непрерывный source.</summary>
        public bool Stop(int handle)
        {
            for (int index = 0; index < active.Length; index++)
            {
                if (active[index].IsActive && active[index].Handle == handle)
                {
                    // default clears IsActive, which frees the slot for FindAvailableSlot.
                    active[index] = default;
                    ActiveCount--;
                    return true;
                }
            }

            return false;
        }

        /// <summary>Возвращает суммарный clamped-сэмпл для Cinemachine extension.</summary>
        public CameraImpulseSample Evaluate(
            float now,
            float globalMultiplier,
            float maximumPositionOffset,
            float maximumRotationDegrees)
        {
            Vector2 position = Vector2.zero;
            float rotation = 0f;

            for (int index = 0; index < active.Length; index++)
            {
                ActiveImpulse impulse = active[index];
                if (!impulse.IsActive)
                {
                    continue;
                }

                // Clamped so that a start time later than now counts as age 0.
                float age = Mathf.Max(0f, now - impulse.StartedAt);
                // A one-shot leaves on the first Evaluate at or after its Duration, while a
                // continuous impulse never expires here.
                if (!impulse.Continuous && age >= impulse.Settings.Duration)
                {
                    active[index] = default;
                    ActiveCount--;
                    continue;
                }

                // Continuous impulses loop the envelope: age 0.45 with Duration 0.3 gives 1.5, and
                // Repeat turns that into 0.5.
                float normalizedAge = impulse.Continuous
                    ? Mathf.Repeat(age / impulse.Settings.Duration, 1f)
                    : Mathf.Clamp01(age / impulse.Settings.Duration);
                float envelope = impulse.Settings.Envelope != null
                    ? impulse.Settings.Envelope.Evaluate(normalizedAge)
                    : 1f - normalizedAge;
                // Frequency in hertz turned into radians: at 8 Hz, 0.25 s of age gives 4π.
                float angle = age * impulse.Settings.Frequency * Mathf.PI * 2f;
                // Using the sequence as a phase offset keeps impulses started together from moving
                // in lockstep, and the different multipliers below decorrelate x, y and roll.
                float seed = impulse.Sequence;
                float amplitude = impulse.Strength * envelope;

                position.x += Mathf.Sin(angle + seed * 1.618f) * impulse.Settings.PositionAmplitude * amplitude;
                position.y += Mathf.Sin(angle * 1.271f + seed * 2.414f) * impulse.Settings.PositionAmplitude * amplitude;
                rotation += Mathf.Sin(angle * 0.873f + seed * 3.142f) * impulse.Settings.RotationAmplitude * amplitude;
            }

            // The multiplier is applied after summing, so it scales the whole mix and can never
            // exceed 1.
            float global = Mathf.Clamp01(globalMultiplier);
            // Example: a sum of (0.3, 0.4) has magnitude 0.5; with global 1 and a limit of 0.25 it
            // becomes (0.15, 0.2).
            position = Vector2.ClampMagnitude(position * global, Mathf.Max(0f, maximumPositionOffset));
            rotation = Mathf.Clamp(rotation * global, -Mathf.Max(0f, maximumRotationDegrees), Mathf.Max(0f, maximumRotationDegrees));
            return new CameraImpulseSample(position, rotation);
        }

        /// <summary>Очищает все активные impulses.</summary>
        public void Clear()
        {
            for (int index = 0; index < active.Length; index++)
            {
                active[index] = default;
            }

            ActiveCount = 0;
        }

        private int FindAvailableSlot()
        {
            for (int index = 0; index < active.Length; index++)
            {
                if (!active[index].IsActive)
                {
                    return index;
                }
            }

            return -1;
        }

        private int FindOldestSlot()
        {
            int oldestIndex = 0;
            // Reached only when every slot is active, so each sequence is a real one and the
            // lowest belongs to the oldest impulse.
            int oldestSequence = active[0].Sequence;
            for (int index = 1; index < active.Length; index++)
            {
                if (active[index].Sequence < oldestSequence)
                {
                    oldestSequence = active[index].Sequence;
                    oldestIndex = index;
                }
            }

            return oldestIndex;
        }

        private struct ActiveImpulse
        {
            public bool IsActive;
            public int Handle;
            public int Sequence;
            public CameraImpulseSettings Settings;
            public float Strength;
            public float StartedAt;
            public bool Continuous;
        }
    }

    /// <summary>
    /// Редактируемый предел одного impulse, authorable в CameraPresentationDefinition.
    /// Значения ограничиваются при попадании в микшер, чтобы asset edits не обходили global clamp.
    /// </summary>
    [System.Serializable]
    public sealed class CameraImpulseProfile
    {
        [SerializeField]
        [Min(0.01f)]
        [Tooltip("Длительность одного импульса в секундах.")]
        private float duration = 0.3f;

        [SerializeField]
        [Min(0f)]
        [Tooltip("Частота колебаний импульса в герцах.")]
        private float frequency = 8f;

        [SerializeField]
        [Min(0f)]
        [Tooltip("Максимальное смещение камеры в мировых единицах до общего ограничения.")]
        private float positionAmplitude = 0.2f;

        [SerializeField]
        [Min(0f)]
        [Tooltip("Максимальный наклон камеры в градусах до общего ограничения.")]
        private float rotationAmplitude = 0.5f;

        [SerializeField]
        [Tooltip("Огибающая силы импульса: время и значение нормализованы от 0 до 1.")]
        private AnimationCurve envelope = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);

        /// <summary>Положительная длительность импульса.</summary>
        public float Duration => Mathf.Max(0.01f, duration);

        /// <summary>Возвращает clamped immutable-настройки для микшера.</summary>
        public CameraImpulseSettings ToSettings()
        {
            // The raw fields are passed on and the constructor clamps them, so inspector values
            // below the minimums cannot reach the mixer.
            return new CameraImpulseSettings(duration, frequency, positionAmplitude, rotationAmplitude, envelope);
        }
    }
}
