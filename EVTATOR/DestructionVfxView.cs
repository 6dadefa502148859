/*
 * Scales the prefab by its collision radius relative to a reference radius. It starts from the
 * scale captured in Awake, so repeated calls do not compound.
 */
using UnityEngine;

namespace EVTATOR
{
    public sealed class DestructionVfxView : MonoBehaviour
    {
        [SerializeField, Min(0.01f), Tooltip("CollisionRadius, которому соответствует authored-размер prefab.")]
        private float referenceCollisionRadius = 0.5f;

        private Vector3 authoredScale;

        private void Awake() => authoredScale = transform.localScale;

        public void Initialize(float collisionRadius)
        {
            // A radius of 1 against a reference of 0.5 doubles the authored scale.
            float multiplier = Mathf.Max(0.01f, collisionRadius) / Mathf.Max(0.01f, referenceCollisionRadius);
            transform.localScale = authoredScale * multiplier;
        }
    }
}
