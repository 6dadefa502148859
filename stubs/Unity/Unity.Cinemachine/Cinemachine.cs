// Part of the Unity stand-in: Unity.Cinemachine cameras, follow and extensions keep their values; the brain puts its camera at the live camera's pose, nothing else is driven (see README, stubs/).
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
        private static int activations;

        /// <summary>When it was last enabled (a count): of equal priorities, the most recent is live.</summary>
        internal int ActivatedAt;

        public Transform Follow { get; set; }

        private void OnEnable() => ActivatedAt = ++activations;

        /// <summary>Places the camera at once.</summary>
        public void ForceCameraPosition(Vector3 pos, Quaternion rot) => transform.SetPositionAndRotation(pos, rot);
    }

    public sealed class CinemachineCamera : CinemachineVirtualCameraBase
    {
        public LensSettings Lens = new LensSettings { FieldOfView = 60f };
    }

    /// <summary>
    /// On the physical camera: in LateUpdate, after the game's scripts moved the virtual cameras, puts its own camera at
    /// the pose of the live CinemachineCamera, the enabled one of highest priority. The game sets no priority (all are
    /// at the default 0), so the most recently enabled one is live.
    /// </summary>
    public sealed class CinemachineBrain : MonoBehaviour
    {
        private void LateUpdate()
        {
            CinemachineCamera live = null;
            foreach (Behaviour behaviour in Lifecycle.Live)
            {
                if (behaviour is CinemachineCamera camera && camera.isActiveAndEnabled && (live == null || camera.ActivatedAt > live.ActivatedAt))
                {
                    live = camera;
                }
            }

            if (live != null)
            {
                transform.SetPositionAndRotation(live.transform.position, live.transform.rotation);
            }
        }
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
