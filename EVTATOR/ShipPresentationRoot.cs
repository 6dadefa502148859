/*
 * Keeps a static map from ship entity to its presentation root, so other code can look up the
 * ship's transform. Bind registers this root, TryGetTransform reads it and drops entries whose
 * object was destroyed, and OnDestroy unregisters.
 */
using System.Collections.Generic;
using Unity.Entities;
using UnityEngine;
using UnityEngine.Rendering;

namespace EVTATOR
{
    /// <summary>
    /// Identifies a ship-sized presentation boundary.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(SortingGroup))]
    public sealed class ShipPresentationRoot : MonoBehaviour
    {
        private static readonly Dictionary<Entity, ShipPresentationRoot> Roots = new Dictionary<Entity, ShipPresentationRoot>();

        private Entity boundEntity = Entity.Null;

        public void Bind(Entity entity)
        {
            Unbind();
            boundEntity = entity;
            // A later bind of the same entity replaces the earlier root, and that older root then
            // leaves the entry alone on Unbind.
            Roots[entity] = this;
        }

        public static bool TryGetTransform(Entity entity, out Transform? root)
        {
            // value != null uses Unity's destroyed-object check, so a destroyed root is removed
            // and reported as missing.
            if (Roots.TryGetValue(entity, out ShipPresentationRoot? value) && value != null)
            {
                root = value.transform;
                return true;
            }

            Roots.Remove(entity);
            root = null;
            return false;
        }

        private void OnDestroy()
        {
            Unbind();
        }

        private void Unbind()
        {
            // Removes the entry only if it still points to this root.
            if (boundEntity != Entity.Null
                && Roots.TryGetValue(boundEntity, out ShipPresentationRoot? value)
                && value == this)
            {
                Roots.Remove(boundEntity);
            }

            boundEntity = Entity.Null;
        }

        /// <summary>
        /// Clears the static map at startup, so entries from an earlier play session do not linger
        /// when statics are not reloaded.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetRegistry()
        {
            Roots.Clear();
        }
    }
}
