// Part of the Unity stand-in: Unity.Cinemachine cameras, follow and extensions keep their values; no camera is driven (see README, stubs/).
using UnityEngine;

namespace Unity.Cinemachine
{
    public struct LensSettings
    {
        public float FieldOfView;
    }

    public struct CameraState
    {
        public Vector3 PositionCorrection;
        public Quaternion OrientationCorrection;
    }

    public static class CinemachineCore
    {
        public enum Stage
        {
            Body = 0,
            Aim = 1,
            Noise = 2,
            Finalize = 3
        }
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
        public Transform Follow { get; set; }

        /// <summary>Places the camera at once.</summary>
        public void ForceCameraPosition(Vector3 pos, Quaternion rot) => transform.SetPositionAndRotation(pos, rot);
    }

    public sealed class CinemachineCamera : CinemachineVirtualCameraBase
    {
        public LensSettings Lens = new LensSettings { FieldOfView = 60f };
    }

    public static class TargetTracking
    {
        public enum BindingMode
        {
            LockToTargetWithWorldUp = 0,
            WorldSpace = 5
        }

        public struct TrackerSettings
        {
            public BindingMode BindingMode;
            public Vector3 PositionDamping;
        }
    }

    public sealed class CinemachineFollow : MonoBehaviour
    {
        public Vector3 FollowOffset;
        public TargetTracking.TrackerSettings TrackerSettings;
    }

    /// <summary>A hook into the camera pipeline; the pipeline is not run here, so the callback is not called.</summary>
    public abstract class CinemachineExtension : MonoBehaviour
    {
        protected abstract void PostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime);
    }
}
