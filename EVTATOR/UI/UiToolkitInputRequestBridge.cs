/*
 * Each frame, checks whether any tracked panel has a visible TextField in focus and writes the
 * result to BlocksGameplayKeyboard on the single ClientUiInputRequest entity of the client world.
 * Panel roots come from PanelRenderer reload callbacks and are kept in a dictionary keyed by
 * renderer. Update re-registers those callbacks while fewer roots are known than non-null
 * renderers are configured. The ECS query is built lazily against
 * World.DefaultGameObjectInjectionWorld, rebuilt when that world changes and disposed on disable.
 * A ConnectionScreenView on the same object can prevent blocking through
 * SuppressesAutomaticKeyboardFocus.
 */
using System.Collections.Generic;
using Unity.Entities;
using UnityEngine;
using UnityEngine.UIElements;

namespace EVTATOR.UI
{
    /// <summary>Публикует UiToolkit text-focus в клиентский запрос ввода, блокирующий клавиатурный gameplay-ввод.</summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(PanelRenderer))]
    public sealed class UiToolkitInputRequestBridge : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("Panel Renderer, фокус которых блокирует клавиатурный gameplay-ввод.")]
        private PanelRenderer[] panelRenderers;

        private readonly Dictionary<PanelRenderer, VisualElement> roots = new Dictionary<PanelRenderer, VisualElement>();
        private World world;
        private EntityQuery requestQuery;
        private bool queryCreated;
        private bool callbacksRegistered;
        private ConnectionScreenView connectionScreenView;

        /// <summary>Проверяет, что focused-элемент является TextField, видимым вместе со всеми предками.</summary>
        /// <param name="focusedElement">Текущий focused-элемент панели.</param>
        /// <returns>True, если focused-элемент является видимым и отображаемым TextField.</returns>
        public static bool IsTextInputFocused(VisualElement focusedElement)
        {
            // Focus on any other element type, such as a Button, never blocks the keyboard.
            if (!(focusedElement is TextField field))
            {
                return false;
            }

            // Walks from the field up to the tree root; one hidden or display-None ancestor makes
            // the field count as unfocused, so a focused field inside a hidden panel does not
            // block input.
            for (VisualElement current = field; current != null; current = current.parent)
            {
                if (!current.visible || current.resolvedStyle.display == DisplayStyle.None)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Запрещает gameplay-keyboard только для реального сфокусированного TextField.</summary>
        /// <param name="focusedElement">Фактический focused-элемент PanelRenderer; не модель готовности UI.</param>
        /// <param name="suppressAutomaticKeyboardFocus">Автофокус подавлен и не является пользовательским вводом.</param>
        /// <returns>True только для visible/displayed TextField без установленной подавляющей причины.</returns>
        public static bool ShouldBlockGameplayKeyboard(VisualElement focusedElement, bool suppressAutomaticKeyboardFocus)
        {
            // Suppression wins: a visible focused TextField still returns false while automatic
            // keyboard focus is suppressed.
            return !suppressAutomaticKeyboardFocus && IsTextInputFocused(focusedElement);
        }

        private void Awake()
        {
            if (panelRenderers == null || panelRenderers.Length == 0)
            {
                // With no renderers configured, the renderer required on this object is used
                // instead.
                panelRenderers = new[] { GetComponent<PanelRenderer>() };
            }
            connectionScreenView = GetComponent<ConnectionScreenView>();
        }

        private void Start()
        {
            RefreshPanelCallbacks();
        }

        private void Update()
        {
            // Registration is retried each frame until every non-null renderer has supplied a
            // root; with two renderers and one known root, 1 < 2 triggers a refresh. A reload with
            // a null root removes its entry and restarts these retries.
            if (roots.Count == 0 || roots.Count < CountConfiguredPanels())
            {
                RefreshPanelCallbacks();
            }
            Publish(HasFocusedTextInput());
        }

        private void OnDisable()
        {
            // Clears the flag before the query is dropped, so gameplay keyboard input is not left
            // blocked after this component is disabled.
            Publish(false);
            DisposeQuery();
        }

        private void OnDestroy()
        {
            if (callbacksRegistered)
            {
                for (int index = 0; index < panelRenderers.Length; index++)
                {
                    panelRenderers[index]?.UnregisterUIReloadCallback(HandleUiReload);
                }
            }
            roots.Clear();
        }

        private void RefreshPanelCallbacks()
        {
            // A lone null entry is replaced with the renderer on this object, matching the
            // fallback in Awake.
            if (panelRenderers.Length == 1 && panelRenderers[0] == null)
            {
                panelRenderers[0] = GetComponent<PanelRenderer>();
            }

            for (int index = 0; index < panelRenderers.Length; index++)
            {
                PanelRenderer panelRenderer = panelRenderers[index];
                if (panelRenderer == null)
                {
                    continue;
                }
                // Removing before adding keeps one callback per renderer across repeated
                // refreshes.
                if (callbacksRegistered)
                {
                    panelRenderer.UnregisterUIReloadCallback(HandleUiReload);
                }
                panelRenderer.RegisterUIReloadCallback(HandleUiReload);
            }
            callbacksRegistered = true;
        }

        private int CountConfiguredPanels()
        {
            int configured = 0;
            for (int index = 0; index < panelRenderers.Length; index++)
            {
                if (panelRenderers[index] != null)
                {
                    configured++;
                }
            }
            return configured;
        }

        private void HandleUiReload(PanelRenderer panelRenderer, VisualElement root, int _)
        {
            // A null root means the renderer no longer has a tree, so its entry is removed instead
            // of holding a stale root.
            if (root == null)
            {
                roots.Remove(panelRenderer);
                return;
            }
            roots[panelRenderer] = root;
        }

        private bool HasFocusedTextInput()
        {
            bool suppressAutomaticKeyboardFocus = connectionScreenView != null && connectionScreenView.SuppressesAutomaticKeyboardFocus;
            foreach (VisualElement root in roots.Values)
            {
                // A root not attached to a panel yields a null focused element, which is not a
                // TextField and so does not block input.
                VisualElement focusedElement = root?.panel?.focusController?.focusedElement as VisualElement;
                if (ShouldBlockGameplayKeyboard(focusedElement, suppressAutomaticKeyboardFocus))
                {
                    return true;
                }
            }
            return false;
        }

        private void Publish(bool blocksGameplayKeyboard)
        {
            // Nothing is written outside a client world or unless exactly one request entity
            // exists; zero or several are skipped silently.
            if (!EnsureQuery() || requestQuery.CalculateEntityCount() != 1)
            {
                return;
            }

            Entity entity = requestQuery.GetSingletonEntity();
            var request = world.EntityManager.GetComponentData<ClientUiInputRequest>(entity);
            // Writing only on a change avoids calling SetComponentData every frame with the same
            // value.
            if (request.BlocksGameplayKeyboard == blocksGameplayKeyboard)
            {
                return;
            }

            request.BlocksGameplayKeyboard = blocksGameplayKeyboard;
            world.EntityManager.SetComponentData(entity, request);
        }

        private bool EnsureQuery()
        {
            World defaultWorld = World.DefaultGameObjectInjectionWorld;
            if (!NetworkWorldSelection.IsClientWorld(defaultWorld))
            {
                return false;
            }
            // The existing query is reused only for the same world instance; any other world gets
            // a freshly built query.
            if (queryCreated && ReferenceEquals(world, defaultWorld))
            {
                return true;
            }

            DisposeQuery();
            world = defaultWorld;
            requestQuery = world.EntityManager.CreateEntityQuery(ComponentType.ReadWrite<ClientUiInputRequest>());
            queryCreated = true;
            return true;
        }

        private void DisposeQuery()
        {
            // Dispose is skipped when the world has already been destroyed; the flags are reset
            // either way, so the next EnsureQuery builds a new query.
            if (queryCreated && world != null && world.IsCreated)
            {
                requestQuery.Dispose();
            }
            queryCreated = false;
            world = null;
        }
    }
}
