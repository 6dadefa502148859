/*
 * Bakes an AutomaticWeaponHost tag onto a weapon owner only after four checks pass. The owner must
 * have an assigned behavior, the behavior must validate, and the same GameObject must hold a
 * GhostAuthoringComponent and a LinkedEntityGroupAuthoring. Each failed check logs an error
 * against the authoring object and bakes nothing.
 */
using Unity.Entities;
using Unity.Entities.Hybrid.Baking;
using Unity.NetCode;
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Marks a weapon owner whose mounted weapons are driven by an AI behavior profile.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(WeaponOwnerAuthoring))]
    public sealed class AutomaticWeaponHostAuthoring : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// The AI profile whose validity gates baking; the baker itself adds only a tag to the
        /// entity.
        /// </summary>
        [SerializeField]
        [Tooltip("Профиль AI, автоматически управляющий вложенными оружейными установками этого владельца.")]
        private AiBehaviorDefinition behavior;

        public AiBehaviorDefinition Behavior => behavior;

        private sealed class AutomaticWeaponHostBaker : Baker<AutomaticWeaponHostAuthoring>
        {
            public override void Bake(AutomaticWeaponHostAuthoring authoring)
            {
                if (authoring.behavior == null)
                {
                    Debug.LogError("AutomaticWeaponHostAuthoring requires an AiBehaviorDefinition.", authoring);
                    return;
                }

                DependsOn(authoring.behavior);
                if (!authoring.behavior.TryValidate(out var error))
                {
                    Debug.LogError(
                        $"AutomaticWeaponHostAuthoring requires a valid behavior: {error}",
                        authoring);
                    return;
                }

                // GetComponent looks only on this GameObject, so the ghost component must sit on
                // the same object, not on a parent or child.
                if (authoring.GetComponent<GhostAuthoringComponent>() == null)
                {
                    Debug.LogError(
                        "AutomaticWeaponHostAuthoring requires a root GhostAuthoringComponent.",
                        authoring);
                    return;
                }

                // This check also uses this object alone, so LinkedEntityGroupAuthoring must be on
                // the same root.
                if (authoring.GetComponent<LinkedEntityGroupAuthoring>() == null)
                {
                    Debug.LogError(
                        "AutomaticWeaponHostAuthoring requires LinkedEntityGroupAuthoring on the ghost root.",
                        authoring);
                    return;
                }

                // The dependency is registered before validation, so correcting an invalid
                // behavior triggers a rebake.
                DependsOn(authoring.behavior);
                // Only the tag component is added here. The behavior asset is not written to the
                // entity by this baker.
                AddComponent<AutomaticWeaponHost>(GetEntity(TransformUsageFlags.Dynamic));
            }
        }
    }
}
