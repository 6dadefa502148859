using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Чистые правила порядка клиентских переходов, вынесенные из MonoBehaviour.
    /// Не обращается к сцене и не ссылается на менеджеры, чтобы оставаться детерминированными в Edit Mode.
    /// </summary>
    public static class ClientSceneFlowPolicy
    {
        /// <summary>Разрешает допуск в арену только после её успешной асинхронной загрузки.</summary>
        public static bool CanBeginAdmission(bool arenaReady, bool arenaLoadFailed)
            => arenaReady && !arenaLoadFailed;

        /// <summary>Разрешает показ арены только после принятия сессии и готовности локальной презентации.</summary>
        public static bool CanRevealArena(bool sessionAccepted, bool localPresentationReady)
            => sessionAccepted && localPresentationReady;

        /// <summary>Старт warp-выхода происходит только после показа арены и прошедшей задержки.</summary>
        public static bool CanStartWarpExit(bool arenaVisible, float elapsedSinceReveal, float delaySeconds)
            => arenaVisible && elapsedSinceReveal >= delaySeconds;

        /// <summary>Трансформирует заданную доменом долю длительности flash'а в фактическую задержку warp'а.</summary>
        public static float CalculateWarpExitDelayFromFlashReveal(float flashRevealSeconds, float delayFraction)
        {
            // A negative reveal duration counts as zero, so the delay is never negative.
            var duration = Mathf.Max(0f, flashRevealSeconds);
            // The fraction is clamped to 0..1, e.g. 0.8 s reveal with fraction 0.25 gives a 0.2 s
            // delay, and 1.5 gives the full 0.8 s.
            var fraction = Mathf.Clamp01(delayFraction);
            return duration * fraction;
        }

        /// <summary>Показывает арену после перехода, только если она запрошена и не запрошен возврат в hub.</summary>
        public static bool ShouldShowArenaAfterTransition(bool requestedArena, bool returnToHubRequested)
            => requestedArena && !returnToHubRequested;
    }
}
