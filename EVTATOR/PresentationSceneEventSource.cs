/*
 * Two components switch renderer visibility for client presentation content.
 * ArenaDynamicPresentationRoot reparents attached visuals under itself, keeps one
 * PresentationRendererVisibility per visual, and switches them together with its own active state.
 * ClientPresentationSceneRoot registers with the current ClientSceneFlowController on Awake and
 * unregisters on destroy. It switches its own renderers and active state on request.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace EVTATOR
{
    /// <summary>
    /// Parents dynamic arena visuals and switches their renderer visibility together with this root.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class ArenaDynamicPresentationRoot : MonoBehaviour
    {
        private readonly Dictionary<GameObject, PresentationRendererVisibility> visualVisibility = new();
        private readonly List<GameObject> staleVisuals = new();

        public bool IsVisible => gameObject.activeSelf;

        public void Attach(GameObject visual)
        {
            if (visual == null) return;
            // Destroyed visuals compare equal to null under Unity's overload but remain as
            // dictionary keys, so they are pruned before each use.
            RemoveDestroyedVisuals();
            if (!visualVisibility.TryGetValue(visual, out var visibility))
            {
                visibility = new PresentationRendererVisibility(visual);
                visualVisibility.Add(visual, visibility);
            }
            // A newly attached visual takes on the root's current active state at once.
            visibility.SetVisible(IsVisible);
            if (visual.transform.parent != transform)
                visual.transform.SetParent(transform, true);
        }

        public void SetVisible(bool visible)
        {
            RemoveDestroyedVisuals();
            foreach (var visibility in visualVisibility.Values)
                visibility.SetVisible(visible);
            if (gameObject.activeSelf != visible)
                gameObject.SetActive(visible);
        }

        private void RemoveDestroyedVisuals()
        {
            staleVisuals.Clear();
            // Stale keys are collected first and removed in a second pass, because the dictionary
            // cannot change while its keys are being enumerated.
            foreach (var visual in visualVisibility.Keys)
            {
                if (visual == null) staleVisuals.Add(visual);
            }
            for (int i = 0; i < staleVisuals.Count; i++) visualVisibility.Remove(staleVisuals[i]);
        }
    }

    [DisallowMultipleComponent]
    public sealed class ClientPresentationSceneRoot : MonoBehaviour
    {
        [SerializeField, Tooltip("Роль этой additive presentation-сцены в клиентском переходе.")]
        private ClientPresentationSceneKind kind;

        private PresentationRendererVisibility rendererVisibility;

        public ClientPresentationSceneKind Kind => kind;

        private void Awake()
        {
            rendererVisibility = new PresentationRendererVisibility(gameObject);
            // When no controller is current, this root stays unregistered.
            ClientSceneFlowController.Current?.RegisterSceneRoot(this);
        }

        private void OnDestroy()
        {
            ClientSceneFlowController.Current?.UnregisterSceneRoot(this);
        }

        public void SetPresentationVisible(bool visible)
        {
            // Created here if this runs before Awake, as happens on an object that has never been
            // active.
            rendererVisibility ??= new PresentationRendererVisibility(gameObject);
            rendererVisibility.SetVisible(visible);
            if (gameObject.activeSelf != visible) gameObject.SetActive(visible);
        }
    }
}
