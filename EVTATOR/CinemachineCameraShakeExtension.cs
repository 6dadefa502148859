using Unity.Cinemachine;
using UnityEngine;

namespace EVTATOR
{
    [DisallowMultipleComponent]
    /// <summary>
    /// Cinemachine pipeline extension that applies the complete camera shake sample in the Noise stage.
    /// </summary>
    public sealed class CinemachineCameraShakeExtension : CinemachineExtension
    {
        /// <summary>
        /// Kept until replaced, so the last sample keeps being applied every frame until a new one,
        /// such as a zero sample, is set.
        /// </summary>
        private CameraImpulseSample sample;

        /// <summary>
        /// Stores the sample consumed by the next Noise-stage callback.
        /// </summary>
        /// <param name="value">Position and rotation offsets for the current rendered frame.</param>
        public void SetSample(in CameraImpulseSample value)
        {
            sample = value;
        }

        /// <summary>
        /// Adds an XY position offset and a rotation around the camera's forward axis in the Noise stage.
        /// </summary>
        protected override void PostPipelineStageCallback(
            CinemachineVirtualCameraBase vcam,
            CinemachineCore.Stage stage,
            ref CameraState state,
            float deltaTime)
        {
            // Applying only in the Noise stage adds shake once per pipeline pass, after follow and
            // aim have settled.
            if (stage != CinemachineCore.Stage.Noise || deltaTime < 0f)
            {
                return;
            }

            // Z is zeroed so shake never changes the camera distance and therefore never changes
            // the apparent zoom.
            state.PositionCorrection += new Vector3(sample.Position.x, sample.Position.y, 0f);
            // Multiplied onto the existing correction so other orientation noise is preserved and
            // the roll is added on top.
            state.OrientationCorrection *= Quaternion.AngleAxis(sample.RotationDegrees, Vector3.forward);
        }
    }
}
