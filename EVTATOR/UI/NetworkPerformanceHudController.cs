/*
 * Shows a frame rate and round-trip time line on the HUD. The controller counts frames and
 * unscaled time, and once the interval has passed it computes the average frame rate and reads the
 * estimated RTT from the client world's in-game connection. It passes both to the pure formatter
 * and then resets its counters. The entity query is cached per world and rebuilt when the default
 * world changes.
 */
namespace EVTATOR.UI
{
    using Unity.Entities;
    using Unity.NetCode;
    using UnityEngine;

    // Чистый форматтер позволяет проверять строку FPS/ping без сцены и ECS-мира.
    public static class NetworkPerformanceHudText
    {
        public static string Format(
            float framesPerSecond,
            float roundTripTimeMs,
            bool hasRtt,
            IUiTextResolver resolver)
        {
            // Values are rounded to whole numbers and negatives become 0; for example, 59.6 fps
            // and 42.4 ms give 60 and 42.
            int roundedFramesPerSecond = Mathf.Max(0, Mathf.RoundToInt(framesPerSecond));
            if (!hasRtt)
            {
                return resolver.Resolve(UiTextKey.NetworkPerformanceWithoutPingFormat, roundedFramesPerSecond);
            }

            return resolver.Resolve(UiTextKey.NetworkPerformanceWithPingFormat,
                roundedFramesPerSecond,
                Mathf.Max(0, Mathf.RoundToInt(roundTripTimeMs)));
        }
    }

    // Локальные FPS и ping без дополнительных сетевых компонентов.
    [DisallowMultipleComponent]
    public sealed class NetworkPerformanceHudController : MonoBehaviour
    {
        [SerializeField, Tooltip("UI Toolkit view, принимающий текст FPS и ping.")]
        PlayerHudView view;
        [SerializeField, Min(0.25f), Tooltip("Интервал обновления текста в секундах; более редкое обновление уменьшает аллокации UI.")]
        float updateIntervalSeconds = 0.5f;

        World world;
        EntityQuery connectionQuery;
        bool queryCreated;
        float elapsedSeconds;
        int elapsedFrames;

        void Awake()
        {
            if (view == null)
            {
                view = GetComponent<PlayerHudView>();
            }
        }

        void Update()
        {
            elapsedFrames++;
            elapsedSeconds += Time.unscaledDeltaTime;
            // Text is rebuilt once per interval from the average over all frames since the last
            // update: 30 frames in 0.5 seconds gives 60.
            if (elapsedSeconds < updateIntervalSeconds)
            {
                return;
            }

            float framesPerSecond = elapsedSeconds > 0f ? elapsedFrames / elapsedSeconds : 0f;
            bool hasRtt = TryReadRtt(out float roundTripTimeMs);
            view?.SetNetworkMetrics(NetworkPerformanceHudText.Format(
                framesPerSecond,
                roundTripTimeMs,
                hasRtt,
                UnityUiTextResolver.Instance));
            elapsedFrames = 0;
            elapsedSeconds = 0f;
        }

        bool TryReadRtt(out float rttMs)
        {
            rttMs = 0f;
            if (!EnsureQuery() || connectionQuery.IsEmpty)
            {
                return false;
            }

            // Completes scheduled jobs that write the ack component before it is read on the main
            // thread.
            world.EntityManager.CompleteDependencyBeforeRO<NetworkSnapshotAck>();
            rttMs = connectionQuery.GetSingleton<NetworkSnapshotAck>().EstimatedRTT;
            // A zero estimate counts as no ping, so the text uses the format without ping.
            return rttMs > 0f;
        }

        // Перевыпускает query при смене ClientWorld, чтобы не трогать disposed world.
        bool EnsureQuery()
        {
            World currentWorld = World.DefaultGameObjectInjectionWorld;
            // Outside a client world no query is made and the text shows the frame rate only.
            if (!NetworkWorldSelection.IsClientWorld(currentWorld))
            {
                return false;
            }

            if (queryCreated && world == currentWorld)
            {
                return true;
            }

            DisposeQuery();
            world = currentWorld;
            connectionQuery = world.EntityManager.CreateEntityQuery(
                ComponentType.ReadOnly<NetworkStreamConnection>(),
                ComponentType.ReadOnly<NetworkSnapshotAck>(),
                ComponentType.ReadOnly<NetworkStreamInGame>());
            queryCreated = true;
            return true;
        }

        void DisposeQuery()
        {
            // A query is disposed only while its world still exists, so one belonging to a
            // destroyed world is not touched; the flag is cleared either way.
            if (queryCreated && world != null && world.IsCreated)
            {
                connectionQuery.Dispose();
            }

            queryCreated = false;
        }

        void OnDestroy()
        {
            DisposeQuery();
        }
    }
}
