/*
 * Plays a reusable warp effect between two points. InitializeTravel resets all state, recolours
 * the effect through TeamVfxBinding, restarts the flight particles and hides the ring and flash.
 * The caller then drives it with SetProgress or SetProgressAtPosition: the aura and particle
 * emitters follow the ship, the aura fades over the last tenth of progress, and full progress
 * stops emission once. A ring, flash and spark burst then runs on unscaled time in LateUpdate, at
 * the start point when a departure is initialised, or at the end point when an arrival completes.
 */
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Presentation pooled warp-перехода (прибытие или отбытие): аура и частицы следуют
    /// за текущей позицией корабля, кольцо и вспышка отмечают точку перехода, не затрагивая
    /// gameplay, prediction или networking.
    /// </summary>
    public sealed class WarpEntryVfxView : MonoBehaviour
    {
        /// <summary>
        /// The normalised progress at which flight particles stop and an arrival burst starts.
        /// </summary>
        private const float FlightStopProgress = 1f;
        /// <summary>
        /// Also used as the aura's pulse rate in radians per second, which gives one pulse about
        /// every 0.35 s.
        /// </summary>
        private const float FlightStreakSpeed = 18f;

        [SerializeField]
        [Tooltip("Световая аура вокруг корабля во время всего варп-полёта.")]
        private SpriteRenderer flightAura;
        [SerializeField]
        [Tooltip("Кольцевые частицы, последовательно возникающие вокруг летящего корабля.")]
        private ParticleSystem flightRings;
        [SerializeField]
        [Tooltip("Вытянутые частицы, летящие вперёд по направлению движения корабля.")]
        private ParticleSystem flightStreaks;
        [SerializeField]
        [Tooltip("Расширяющееся кольцо в точке завершения варпа.")]
        private SpriteRenderer arrivalRing;
        [SerializeField]
        [Tooltip("Короткая яркая вспышка в точке завершения варпа.")]
        private SpriteRenderer arrivalFlash;
        [SerializeField]
        [Tooltip("Одноразовый burst искр в точке завершения варпа.")]
        private ParticleSystem arrivalSparks;

        private const float ArrivalRingStartScale = 1.2f;
        private const float ArrivalRingEndScale = 5.25f;
        private const float ArrivalFlashDuration = .28f;
        /// <summary>
        /// The ring reaches its final scale in 0.12 s, while the flash takes 0.28 s to fade.
        /// </summary>
        internal const float ArrivalRingDuration = .12f;

        private Vector2 start;
        private Vector2 end;
        private Vector2 burstPosition;
        /// <summary>
        /// A negative value means no burst is playing, which keeps LateUpdate idle.
        /// </summary>
        private float arrivalStartedAt = -1f;
        private WarpTravelMode travelMode;
        private bool flightStopped;

        public void Initialize(Vector2 startPosition, Vector2 endPosition, TeamVisualPalette palette)
        {
            InitializeTravel(startPosition, endPosition, palette, WarpTravelMode.Arrival);
        }

        public void InitializeDeparture(Vector2 startPosition, Vector2 endPosition, TeamVisualPalette palette)
        {
            InitializeTravel(startPosition, endPosition, palette, WarpTravelMode.Departure);
        }

        private void InitializeTravel(
            Vector2 startPosition, Vector2 endPosition, TeamVisualPalette palette, WarpTravelMode mode)
        {
            start = startPosition;
            end = endPosition;
            travelMode = mode;
            arrivalStartedAt = -1f;
            flightStopped = false;
            TeamVfxBinding.Configure(gameObject, palette);
            PrepareFlightParticles(flightRings);
            PrepareFlightParticles(flightStreaks);
            if (arrivalSparks != null)
                arrivalSparks.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            ConfigureFlightVelocity();
            // A tiny scale and zero alpha hide the ring and flash until a burst starts.
            ConfigureRadial(arrivalRing, end, .01f, WithAlpha(Color.white, 0f));
            ConfigureRadial(arrivalFlash, end, .01f, WithAlpha(Color.white, 0f));
            // A departure bursts at its start point right away; an arrival waits for
            // CompleteFlight.
            if (travelMode == WarpTravelMode.Departure)
                BeginBurst(start);
            SetProgress(0f);
        }

        public void SetProgress(float value)
        {
            var clamped = Mathf.Clamp01(value);
            var travelProgress = WarpPresentationMath.EvaluateTravelProgress(clamped, travelMode);
            // Position comes from eased progress, while the raw clamped value still drives the
            // aura fade and completion.
            var current = Vector2.Lerp(start, end, travelProgress);
            SetProgressAtPosition(clamped, current);
        }

        /// <summary>
        /// Lets the caller supply the ship's actual position; here progress only controls the fade
        /// and the one-time completion.
        /// </summary>
        public void SetProgressAtPosition(float value, Vector2 current)
        {
            var clamped = Mathf.Clamp01(value);
            UpdateFlight(current, clamped);
            // flightStopped makes emission stop and the arrival burst fire only once, however many
            // times full progress is reported.
            if (clamped >= FlightStopProgress && !flightStopped)
                CompleteFlight();
        }

        private void LateUpdate()
        {
            if (arrivalStartedAt < 0f)
                return;
            // Unscaled time keeps the burst at the same pace when the time scale is slowed or
            // paused.
            var age = Time.unscaledTime - arrivalStartedAt;
            var ringAge = Mathf.Clamp01(age / ArrivalRingDuration);
            var flashAge = Mathf.Clamp01(age / ArrivalFlashDuration);
            // At age 0.06 s the ring is at scale 3.225 with alpha 0.475; the flash reaches the
            // same alpha and a scale of 2.9 at 0.14 s; both stay at zero alpha once their
            // durations pass.
            ConfigureRadial(arrivalRing, burstPosition, EvaluateArrivalRingScale(age), WithAlpha(Color.white, (1f - ringAge) * .95f));
            ConfigureRadial(arrivalFlash, burstPosition, Mathf.Lerp(.8f, 5f, flashAge), WithAlpha(Color.white, (1f - flashAge) * .95f));
        }

        private void UpdateFlight(Vector2 current, float progress)
        {
            if (flightAura != null)
            {
                // pulse swings between 0 and 1. fade stays at 1 up to progress 0.9, is 0.5 at 0.95
                // and 0 at 1. So the aura scales between 2.6 and 3.2, and its alpha runs between
                // 0.35 and 0.65 times fade.
                var pulse = Mathf.Sin(Time.unscaledTime * FlightStreakSpeed) * .5f + .5f;
                var fade = 1f - Mathf.InverseLerp(.9f, 1f, progress);
                ConfigureRadial(flightAura, current, Mathf.Lerp(2.6f, 3.2f, pulse), WithAlpha(Color.white, Mathf.Lerp(.35f, .65f, pulse) * fade));
            }
            if (flightRings != null)
                flightRings.transform.position = (Vector3)current;
            if (flightStreaks != null)
                flightStreaks.transform.position = (Vector3)current;
        }

        private void CompleteFlight()
        {
            if (!flightStopped)
            {
                if (flightRings != null)
                    flightRings.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                if (flightStreaks != null)
                    flightStreaks.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                flightStopped = true;
            }
            if (flightAura != null)
                flightAura.color = Color.clear;
            if (travelMode == WarpTravelMode.Arrival)
                BeginBurst(end);
        }

        private void BeginBurst(Vector2 position)
        {
            burstPosition = position;
            arrivalStartedAt = Time.unscaledTime;
            ConfigureRadial(arrivalRing, position, ArrivalRingStartScale, Color.white);
            ConfigureRadial(arrivalFlash, position, .8f, Color.white);
            if (arrivalSparks != null)
            {
                var main = arrivalSparks.main;
                main.startColor = Color.white;
                arrivalSparks.transform.position = (Vector3)position;
                arrivalSparks.Play(true);
            }
        }

        private void PrepareFlightParticles(ParticleSystem particles)
        {
            if (particles == null)
                return;
            // Clearing before Play gives a pooled instance a fresh start without leftovers from
            // its last warp.
            particles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = particles.main;
            main.startColor = Color.white;
            particles.Play(true);
        }

        private void ConfigureFlightVelocity()
        {
            if (flightStreaks == null)
                return;
            var velocity = GetFlightStreakVelocity(start, end);
            var module = flightStreaks.velocityOverLifetime;
            module.enabled = true;
            // World space keeps the streaks moving along the travel direction whatever the
            // emitter's rotation.
            module.space = ParticleSystemSimulationSpace.World;
            module.x = new ParticleSystem.MinMaxCurve(velocity.x);
            module.y = new ParticleSystem.MinMaxCurve(velocity.y);
            module.z = new ParticleSystem.MinMaxCurve(0f);
        }

        internal static Vector2 GetFlightStreakVelocity(Vector2 startPosition, Vector2 endPosition)
        {
            var delta = endPosition - startPosition;
            // If the points are within 0.01 units, the direction falls back to up; from (0,0) to
            // (3,4) the velocity is (10.8, 14.4).
            var direction = delta.sqrMagnitude > 0.0001f ? delta.normalized : Vector2.up;
            return direction * FlightStreakSpeed;
        }

        internal static float EvaluateArrivalRingScale(float age)
        {
            var progress = Mathf.Clamp01(age / ArrivalRingDuration);
            return Mathf.Lerp(ArrivalRingStartScale, ArrivalRingEndScale, progress);
        }

        private static void ConfigureRadial(SpriteRenderer renderer, Vector2 position, float scale, Color color)
        {
            if (renderer == null)
                return;
            renderer.transform.position = (Vector3)position;
            renderer.transform.localScale = new Vector3(scale, scale, 1f);
            renderer.color = color;
        }

        private static Color WithAlpha(Color color, float alpha)
        {
            color.a = Mathf.Clamp01(alpha);
            return color;
        }
    }
}
