/*
 * MonoBehaviour that shows or hides an assigned loaded-projectile visual on request.
 */
using UnityEngine;

namespace EVTATOR
{
    [DisallowMultipleComponent]
    public sealed class LoadedProjectileView : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("Визуальный корпус заряженного снаряда; выключается при пуске и включается после перезарядки.")]
        private GameObject loadedVisual;

        public GameObject LoadedVisual => loadedVisual;

        public void SetLoaded(bool loaded)
        {
            // Does nothing when no visual is assigned, and calls SetActive only when the active
            // state actually changes.
            if (loadedVisual != null && loadedVisual.activeSelf != loaded)
            {
                loadedVisual.SetActive(loaded);
            }
        }
    }
}
