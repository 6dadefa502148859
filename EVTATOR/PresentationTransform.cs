using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Applies gameplay-plane placement without overwriting the presentation sorting depth.
    /// The simulation owns X/Y on its 2D plane; Unity owns Z depth.
    /// </summary>
    public static class PresentationTransform
    {
        public static void ApplyWorldPosePreservingDepth(
            Transform target,
            Vector3 position,
            Quaternion rotation)
        {
            // Only X/Y come from the simulation; the target's current Z is written back.
            position.z = target.position.z;
            target.SetPositionAndRotation(position, rotation);
        }

        public static void SetLocalXyPreservingDepth(Transform target, Vector2 position)
        {
            Vector3 local = target.localPosition;
            local.x = position.x;
            local.y = position.y;
            target.localPosition = local;
        }
    }
}
