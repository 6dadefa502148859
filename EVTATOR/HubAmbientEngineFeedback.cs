/*
 * Drives the exhaust intensity of child EngineExhaust components from whether this object actually
 * moved since the last frame. Each LateUpdate measures the XY displacement and turns any movement
 * into full thrust and no movement into zero. It passes that target to every exhaust with the
 * attack, release and curve settings from the tuning asset. Exhausts are reset when the component
 * is enabled and when it is disabled.
 */
using Unity.Mathematics;
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Ambient-выхлоп корабля в hub: следует его фактическому движению и использует общие настройки плавного включения и затухания.
    /// Длительности задаются в секундах.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class HubAmbientEngineFeedback : MonoBehaviour
    {
        [SerializeField, Tooltip("Общие настройки плавного включения и затухания выхлопа; длительности заданы в секундах.")]
        private ShipMovementTuningDefinition movementTuning;

        private EngineExhaust[] exhausts;
        private Vector3 previousPosition;

        private void OnEnable()
        {
            previousPosition = transform.position;
            // Found once, including inactive children; exhausts added after the first enable are
            // not picked up.
            exhausts ??= GetComponentsInChildren<EngineExhaust>(true);
            for (int i = 0; i < exhausts.Length; i++)
                exhausts[i].ResetIntensity();
        }

        private void LateUpdate() => UpdateFeedback(Time.deltaTime);

        private void UpdateFeedback(float deltaSeconds)
        {
            var position = transform.position;
            var displacement = (Vector2)(position - previousPosition);
            // The position is stored before the early return, so frames skipped for missing tuning
            // do not add up into one large displacement.
            previousPosition = position;
            if (movementTuning == null || deltaSeconds <= 0f || exhausts == null)
                return;

            // Movement above 1e-4 units per frame counts as full thrust; there is no partial
            // value.
            var measuredThrust = displacement.sqrMagnitude > 1e-8f ? 1f : 0f;
            var target = new float2(0f, measuredThrust);
            for (int i = 0; i < exhausts.Length; i++)
                exhausts[i].UpdateIntensity(
                    target,
                    0f,
                    movementTuning.ExhaustAttackSeconds,
                    movementTuning.ExhaustReleaseSeconds,
                    movementTuning.ExhaustThrustCurve,
                    deltaSeconds);
        }

        private void OnDisable()
        {
            if (exhausts == null)
                return;
            for (int i = 0; i < exhausts.Length; i++)
                exhausts[i].ResetIntensity();
        }
    }
}
