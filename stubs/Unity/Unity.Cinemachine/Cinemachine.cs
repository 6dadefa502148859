// Part of the Unity stand-in: Unity.Cinemachine; the brain runs the live camera's follow (world-space offset, damping) and its extensions' stage callbacks, and puts its camera at the corrected pose; nothing else of Cinemachine (see README, stubs/).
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
    /// On the physical camera, after the game's LateUpdates: runs the pipeline of the live CinemachineCamera, the
    /// enabled one of highest priority. The game sets no priority (all are at the default 0), so the most recently
    /// enabled one is live. Body: with a Follow target and a CinemachineFollow, the virtual camera moves towards
    /// Follow.position + FollowOffset (world space), eased per axis by PositionDamping. Then each enabled extension on
    /// it is called for Body, Aim, Noise and Finalize, and the brain puts its own camera at the virtual camera's pose
    /// with the corrections, which the virtual camera does not take.
    /// </summary>
    [DefaultExecutionOrder(int.MaxValue)]
    public sealed class CinemachineBrain : MonoBehaviour
    {
        /// <summary>A damping is the time to close 99% of the gap: e^-4.6 of it is left.</summary>
        private const float DampingRate = 4.6f;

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

            if (live == null)
            {
                return;
            }

            float deltaTime = Time.deltaTime;
            Transform pose = live.transform;
            if (live.Follow != null && live.TryGetComponent(out CinemachineFollow follow))
            {
                Vector3 goal = live.Follow.position + follow.FollowOffset;
                Vector3 damping = follow.TrackerSettings.PositionDamping;
                Vector3 position = pose.position;
                pose.position = new Vector3(
                    Ease(position.x, goal.x, damping.x, deltaTime),
                    Ease(position.y, goal.y, damping.y, deltaTime),
                    Ease(position.z, goal.z, damping.z, deltaTime));
            }

            var state = new CameraState { OrientationCorrection = Quaternion.identity };
            CinemachineExtension[] extensions = live.gameObject.GetComponents<CinemachineExtension>();
            for (CinemachineCore.Stage stage = CinemachineCore.Stage.Body; stage <= CinemachineCore.Stage.Finalize; stage++)
            {
                foreach (CinemachineExtension extension in extensions)
                {
                    if (extension.enabled)
                    {
                        extension.InvokePostPipelineStageCallback(live, stage, ref state, deltaTime);
                    }
                }
            }

            transform.SetPositionAndRotation(pose.position + state.PositionCorrection, pose.rotation * state.OrientationCorrection);
        }

        private static float Ease(float from, float to, float damping, float deltaTime)
        {
            return damping <= 0f ? to : from + (to - from) * (1f - Mathf.Exp(-DampingRate * deltaTime / damping));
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

    /// <summary>A hook into the live camera's pipeline: the brain calls it for each stage, each frame.</summary>
    public abstract class CinemachineExtension : MonoBehaviour
    {
        internal void InvokePostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime)
            => PostPipelineStageCallback(vcam, stage, ref state, deltaTime);

        protected abstract void PostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime);
    }
}
