/*
 * Prepares an instantiated ship prefab for display: PrepareReplay turns off local-input
 * behaviours, and Prepare also binds the prefab's ShipPresentationRoot to the ship entity.
 */
using Unity.Entities;
using UnityEngine;

namespace EVTATOR
{
    public static class ShipPresentationView
    {
        public static void Prepare(GameObject view, Entity shipEntity)
        {
            // Prepare always runs the replay cleanup too, so the presenter and weapons are off for
            // every prepared view.
            PrepareReplay(view);
            ShipPresentationRoot root = view.GetComponentInChildren<ShipPresentationRoot>(true);
            if (root != null)
            {
                root.Bind(shipEntity);
            }
        }

        public static void PrepareReplay(GameObject view)
        {
            // Replay ghosts are entity-only. Remove every prefab behaviour that touches local input.
            PlayerShipPresenter presenter = view.GetComponentInChildren<PlayerShipPresenter>(true);
            if (presenter != null)
            {
                presenter.enabled = false;
            }

            // Weapons are deactivated as whole objects, and the true argument also finds ones that
            // are already inactive.
            foreach (WeaponAuthoring weapon in view.GetComponentsInChildren<WeaponAuthoring>(true))
            {
                weapon.gameObject.SetActive(false);
            }
        }
    }
}
