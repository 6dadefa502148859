/*
 * Loads a scene additively by its build index and reports whether it is loaded, and plays a
 * full-screen coloured cover that fades in, runs a caller's callback while the screen is opaque,
 * then fades out. ClientWarpTransition builds its own overlay canvas under its object in Awake and
 * starts fully transparent. Play is a coroutine; a second call while one is running exits at once
 * without covering or invoking the callback. The fades use unscaled time, so they keep moving when
 * Time.timeScale is zero.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace EVTATOR
{
    /// <summary>
    /// Asset-based ссылка на сцену с индексом для собранного player'а и сохранением ссылки в Inspector Editor при переименовании сцены.
    /// </summary>
    [Serializable]
    public sealed class ClientSceneReference
    {
        [SerializeField, Tooltip("Scene asset для запуска в Editor; ссылка сохраняется при переименовании сцены.")]
        private UnityEngine.Object editorSceneAsset;

        [SerializeField, Tooltip("Индекс сцены в клиентском Build Profile, используемый в собранном player.")]
        private int buildIndex = -1;

        /// <summary>Проверяет фактическую загрузку сцены, а не только заполнение ссылки в Inspector.</summary>
        public bool IsLoaded => buildIndex >= 0 && SceneManager.GetSceneByBuildIndex(buildIndex).isLoaded;

        /// <summary>Загружает сцену аддитивно; вызывающий overlay решает, когда её активировать.</summary>
        public AsyncOperation LoadAdditive()
        {
            return buildIndex < 0 ? null : SceneManager.LoadSceneAsync(buildIndex, LoadSceneMode.Additive);
        }
    }

    /// <summary>
    /// Полноэкранный непрозрачный переход для смены activation-сцены без показа hub под ареной или наоборот.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Camera))]
    public sealed class ClientWarpTransition : MonoBehaviour
    {
        private static readonly Color WarpColor = new Color(0.52f, 0.90f, 1f, 1f);

        private Image overlay;
        private bool running;

        public bool IsRunning => running;

        private void Awake()
        {
            var canvasObject = new GameObject("Warp Screen Cover");
            canvasObject.transform.SetParent(transform, false);
            var canvas = canvasObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // The highest short sorting order puts this cover above overlay canvases with lower
            // sorting orders.
            canvas.sortingOrder = short.MaxValue;
            var imageObject = new GameObject("Cover", typeof(RectTransform));
            imageObject.transform.SetParent(canvasObject.transform, false);
            var rectTransform = imageObject.GetComponent<RectTransform>();
            // Anchors at 0 and 1 with zero offsets stretch the cover over the whole canvas at any
            // resolution.
            rectTransform.anchorMin = Vector2.zero;
            rectTransform.anchorMax = Vector2.one;
            rectTransform.offsetMin = Vector2.zero;
            rectTransform.offsetMax = Vector2.zero;
            overlay = imageObject.AddComponent<Image>();
            // With raycasts off, the cover does not catch pointer clicks aimed at UI underneath
            // it.
            overlay.raycastTarget = false;
            SetAlpha(0f);
        }

        public IEnumerator Play(float coverSeconds, float revealSeconds, Action whileCovered)
        {
            // A caller that depends on whileCovered running should check IsRunning first, since
            // this call would skip it.
            if (running)
                yield break;

            running = true;
            yield return Animate(0f, 1f, coverSeconds); // закрываем экран в warp-цвете
            whileCovered?.Invoke(); // сцены меняются только после полного закрытия
            yield return null; // даём Unity применить выгрузку/загрузку перед открытием
            yield return Animate(1f, 0f, revealSeconds);
            running = false;
        }

        private IEnumerator Animate(float from, float to, float duration)
        {
            var elapsed = 0f;
            // The 0.01 s floor avoids dividing by zero; a duration of 0 or less still takes at
            // least one frame.
            var safeDuration = Mathf.Max(0.01f, duration);
            while (elapsed < safeDuration)
            {
                elapsed += Time.unscaledDeltaTime;
                // Example: duration 0.5 and elapsed 0.25 give a fraction of 0.5, SmoothStep gives
                // 0.5, so a 0 to 1 fade sets alpha 0.5.
                var t = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(elapsed / safeDuration));
                SetAlpha(Mathf.LerpUnclamped(from, to, t));
                yield return null;
            }
            SetAlpha(to);
        }

        private void SetAlpha(float alpha)
        {
            if (overlay == null)
                return;
            overlay.color = new Color(WarpColor.r, WarpColor.g, WarpColor.b, Mathf.Clamp01(alpha));
            // Below about 0.001 alpha the cover object is switched off, so it is not drawn at all.
            overlay.gameObject.SetActive(alpha > 0.001f);
        }
    }
}
