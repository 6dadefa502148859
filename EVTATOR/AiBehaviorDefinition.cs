/*
 * Stores the settings of one AI installation as a Unity asset: decision cadence, target lock and
 * grace times, view and retention sizes, aim and prediction settings, a priority order of target
 * categories, and a finite-state machine built from State, Transition and Condition structs.
 * TryValidateDefinition checks the numbers first, then the category list, then each state in array
 * order, handing actions to ValidateActions and transitions to ValidateTransitions. The first
 * failure stops the scan, and its message names the asset and, for state errors, the state index.
 * The fields follow the validation methods and are exposed through read-only properties.
 */
namespace EVTATOR
{
    using System;
    using UnityEngine;

    // Декларативные настройки одной ИИ-установки и её графа поведения.
    [CreateAssetMenu(
        menuName = "EVTATOR/Gameplay/AI Behavior Definition",
        fileName = "AiBehaviorDefinition")]
    public sealed class AiBehaviorDefinition : GameplayDefinition
    {
        // Числовая проверка, коллекции, состояния ссылки и все условия/действия.
        protected override bool TryValidateDefinition(out string error)
        {
            // Lock and grace times may be zero, but the decision interval may not. viewSize and
            // retentionRangeMultiplier are also tested for NaN and infinity. Retention must be at
            // least 1, so a range it multiplies never becomes smaller. switchAdvantage,
            // predictionFactor and aimToleranceDegrees are held to the same bounds as their
            // inspector Range attributes.
            if (decisionIntervalSeconds <= 0f
                || minimumLockSeconds < 0f
                || lostTargetGraceSeconds < 0f
                || viewSize <= 0f
                || float.IsNaN(viewSize)
                || float.IsInfinity(viewSize)
                || retentionRangeMultiplier < 1f
                || float.IsNaN(retentionRangeMultiplier)
                || float.IsInfinity(retentionRangeMultiplier)
                || switchAdvantage < 0f
                || switchAdvantage > 1f
                || aimToleranceDegrees < 0f
                || aimToleranceDegrees > 180f
                || predictionFactor < 0f
                || predictionFactor > 1f)
            {
                error = name + " contains invalid timing or targeting values.";
                return false;
            }

            // The list may hold one to seven entries, matching the seven byte values 0 to 6
            // accepted below, so a full list without duplicates orders each of them exactly once.
            if (categoryPriorities == null || categoryPriorities.Length == 0
                || categoryPriorities.Length > 7)
            {
                error = name + " requires 1-7 target category priorities.";
                return false;
            }

            for (var categoryIndex = 0; categoryIndex < categoryPriorities.Length; categoryIndex++)
            {
                // Any entry whose byte value is 7 or more is rejected.
                if ((byte)categoryPriorities[categoryIndex] >= 7)
                {
                    error = name + " contains an invalid target category.";
                    return false;
                }

                // Each entry is compared with every earlier one. For priorities [0, 3, 3], index 2
                // matches index 1 and the duplicate error is returned. The quadratic cost stays
                // small because the list holds at most seven entries.
                for (var previousIndex = 0; previousIndex < categoryIndex; previousIndex++)
                {
                    if (categoryPriorities[previousIndex] == categoryPriorities[categoryIndex])
                    {
                        error = name + " contains duplicate target categories.";
                        return false;
                    }
                }
            }

            // A null or empty state array, or an initial index at or past its end, fails before
            // any state is inspected.
            if (states == null || states.Length == 0 || initialStateIndex >= states.Length)
            {
                error = name + " requires states and a valid initial state.";
                return false;
            }

            for (var index = 0; index < states.Length; index++)
            {
                var state = states[index];

                // States are checked in order, and an empty or whitespace-only name stops the scan
                // at that state index.
                if (string.IsNullOrWhiteSpace(state.Name))
                {
                    error = string.Format("{0} state {1} requires a name.", name, index);
                    return false;
                }

                // Because of short-circuit evaluation, transitions are checked only if the actions
                // passed. Both helpers set error themselves, so the method returns without
                // overwriting it.
                if (!ValidateActions(state.Actions, index, out error)
                    || !ValidateTransitions(state.Transitions, index, states.Length, out error))
                {
                    return false;
                }
            }

            error = null;
            return true;
        }

        // Отклоняет неизвестные и конфликтующие действия FSM.
        private bool ValidateActions(AiActionKind[] actions, int stateIndex, out string error)
        {
            // Across the whole action list, these flags record whether the state asks to select a
            // target and whether it asks to clear one.
            var selects = false;
            var clears = false;

            // A null action array is accepted and validates the same as an empty one.
            if (actions != null)
            {
                for (var actionIndex = 0; actionIndex < actions.Length; actionIndex++)
                {
                    // Enum.IsDefined rejects stored integers that have no matching AiActionKind
                    // member.
                    if (!Enum.IsDefined(typeof(AiActionKind), actions[actionIndex]))
                    {
                        error = string.Format("{0} state {1} contains an unknown action.", name, stateIndex);
                        return false;
                    }

                    selects |= actions[actionIndex] == AiActionKind.SelectTarget;
                    clears |= actions[actionIndex] == AiActionKind.ClearTarget;

                    // Each action may appear only once per state; an earlier equal entry fails the
                    // state.
                    for (var previousIndex = 0; previousIndex < actionIndex; previousIndex++)
                    {
                        if (actions[previousIndex] == actions[actionIndex])
                        {
                            error = string.Format("{0} state {1} contains a duplicate action.", name, stateIndex);
                            return false;
                        }
                    }
                }
            }

            // This check runs after the loop, so the conflict is caught wherever the two actions
            // sit in the list.
            if (selects && clears)
            {
                error = string.Format(
                    "{0} state {1} cannot select and clear a target together.",
                    name,
                    stateIndex);
                return false;
            }

            error = null;
            return true;
        }

        // Проверяет конечность переходов и корректность пороговых значений.
        private bool ValidateTransitions(
            Transition[] transitions,
            int stateIndex,
            int stateCount,
            out string error)
        {
            // terminal records whether the previous transition had no conditions. Such a
            // transition is treated as unconditional, as the error text says, so no transition may
            // follow it in the state's list.
            var terminal = false;

            if (transitions != null)
            {
                for (var transitionIndex = 0; transitionIndex < transitions.Length; transitionIndex++)
                {
                    var transition = transitions[transitionIndex];

                    // The check runs before the current transition is examined. For transitions [A
                    // with conditions, B without, C], the scan reaches C with terminal set by B
                    // and fails.
                    if (terminal)
                    {
                        error = string.Format(
                            "{0} state {1} has a transition after an unconditional transition.",
                            name,
                            stateIndex);
                        return false;
                    }

                    // The destination must index into the same state array; a transition back to
                    // its own state is allowed.
                    if (transition.DestinationStateIndex < 0
                        || transition.DestinationStateIndex >= stateCount)
                    {
                        error = string.Format(
                            "{0} state {1} has an invalid transition destination.",
                            name,
                            stateIndex);
                        return false;
                    }

                    var conditions = transition.Conditions;
                    // A null condition array and an empty one both count as unconditional.
                    terminal = conditions == null || conditions.Length == 0;

                    if (conditions != null)
                    {
                        for (var conditionIndex = 0; conditionIndex < conditions.Length; conditionIndex++)
                        {
                            var condition = conditions[conditionIndex];

                            // Each condition needs a defined kind and a non-negative threshold;
                            // negate has no constraint.
                            if (!Enum.IsDefined(typeof(AiConditionKind), condition.Kind)
                                || condition.Value < 0f)
                            {
                                error = string.Format(
                                    "{0} state {1} contains an invalid condition.",
                                    name,
                                    stateIndex);
                                return false;
                            }
                        }
                    }
                }
            }

            // Reaching this point means every transition passed. A null or empty transition list
            // is also valid.
            error = null;
            return true;
        }

        // ─── Decision cadence ───────────────────────────────────────────────
        [Header("Decision")]
        // Интервал полного AI-планирования, секунды.
        [SerializeField, Min(0.01f)]
        [Tooltip("Интервал между AI-решениями в секундах; наведение и разрешение огня обновляются каждый simulation tick.")]
        private float decisionIntervalSeconds = 0.1f;

        // Базовое время защиты выбранной цели, секунды.
        [SerializeField, Min(0f)]
        [Tooltip("Минимальное время удержания выбранной цели до разрешения переключиться на более выгодную.")]
        private float minimumLockSeconds = 0.5f;

        // Грейс удержания цели после потери условий, секунды.
        [SerializeField, Min(0f)]
        [Tooltip("Время сохранения цели после временной потери допустимости, прежде чем сбросить её.")]
        private float lostTargetGraceSeconds = 0.2f;

        // ─── Targeting and firing policy ────────────────────────────────────
        [Header("Targeting")]
        // Базовый размер обзора AI-установки, мировые единицы.
        [SerializeField, Min(0.01f)]
        [Tooltip("Базовый размер обзора AI-установки в мировых единицах. Захват и удержание цели ограничиваются этим значением × 1,25; AI-корабль использует обзор своего корпуса.")]
        private float viewSize = 10f;

        // Коэффициент Retention относительно текущей эффективной
        // дальности оружия.
        [SerializeField, Min(1f)]
        [Tooltip("Коэффициент удержания относительно текущей эффективной дальности оружия. Для автоматических турелей acquisition берётся из оружия, а retention = дальность × коэффициент.")]
        private float retentionRangeMultiplier = 1.1f;

        // Необходимое относительное преимущество переключения в категории.
        [SerializeField, Range(0f, 1f)]
        [Tooltip("Требуемое относительное преимущество новой цели по дистанции для переключения внутри одной категории.")]
        private float switchAdvantage = 0.2f;

        // Допустимый угловой промах для разрешения огня, градусы.
        [SerializeField, Range(0f, 180f)]
        [Tooltip("Допустимый угол между стволом и упреждённой точкой для огня. Больший угол позволяет начинать стрелять раньше полного доворота.")]
        private float aimToleranceDegrees = 5f;

        // Доля точного баллистического упреждения.
        [SerializeField, Range(0f, 1f)]
        [Tooltip("Доля упреждения: 0 — текущая позиция цели, 1 — рассчитанная точка перехвата.")]
        private float predictionFactor = 1f;

        // Порядок категорий задаёт приоритет выбора цели.
        [SerializeField]
        [Tooltip("Приоритет категорий целей: AI выбирает ближайшую цель из первой непустой допустимой категории.")]
        private InteractionCategory[] categoryPriorities = new InteractionCategory[1];

        // ─── Finite-state machine ───────────────────────────────────────────
        [Header("FSM")]
        // Индекс начального состояния FSM.
        [SerializeField, Min(0)]
        [Tooltip("Индекс состояния, с которого начинает работу FSM.")]
        private int initialStateIndex;

        // Граф состояний, проверяемых по порядку переходов.
        [SerializeField]
        [Tooltip("Список состояний AI, их действий и переходов.")]
        private State[] states;

        public float DecisionIntervalSeconds => decisionIntervalSeconds;
        public float MinimumLockSeconds => minimumLockSeconds;
        public float LostTargetGraceSeconds => lostTargetGraceSeconds;
        public float ViewSize => viewSize;
        public float RetentionRangeMultiplier => retentionRangeMultiplier;
        public float SwitchAdvantage => switchAdvantage;
        public float AimToleranceDegrees => aimToleranceDegrees;
        public float PredictionFactor => predictionFactor;
        /// <summary>
        /// The property returns the array itself, not a copy, so writing into CategoryPriorities
        /// changes the asset's data.
        /// </summary>
        public InteractionCategory[] CategoryPriorities => categoryPriorities;
        public int InitialStateIndex => initialStateIndex;
        public State[] States => states;

        /// <summary>
        /// A Condition is one test within a transition: kind selects the check, negate inverts its
        /// result and value is its threshold, which validation requires to be non-negative.
        /// </summary>
        [Serializable]
        public struct Condition
        {
            [SerializeField]
            [Tooltip("Тип проверки, необходимой для перехода.")]
            private AiConditionKind kind;

            [SerializeField]
            [Tooltip("Инвертирует результат условия.")]
            private bool negate;

            [SerializeField, Min(0f)]
            [Tooltip("Порог условия: градусы для ошибки наведения или секунды для времени в состоянии; для проверки цели не используется.")]
            private float value;

            public AiConditionKind Kind => kind;
            public bool Negate => negate;
            public float Value => value;
        }

        /// <summary>
        /// A Transition pairs a destination index with conditions that must all hold together. An
        /// empty set makes it unconditional, and it must then be the last transition in its state's
        /// list.
        /// </summary>
        [Serializable]
        public struct Transition
        {
            [SerializeField, Min(0)]
            [Tooltip("Индекс состояния, в которое перейдёт FSM при выполнении всех условий.")]
            private int destinationStateIndex;

            [SerializeField]
            [Tooltip("Условия перехода; все элементы должны выполниться одновременно.")]
            private Condition[] conditions;

            public int DestinationStateIndex => destinationStateIndex;
            public Condition[] Conditions => conditions;
        }

        /// <summary>
        /// A State has a display name that must not be blank, an action list with no duplicates and
        /// no select/clear pair, and transitions that are checked in order.
        /// </summary>
        [Serializable]
        public struct State
        {
            [SerializeField]
            [Tooltip("Понятное имя состояния для редактирования и диагностики.")]
            private string name;

            [SerializeField]
            [Tooltip("Действия, выполняемые при каждом AI-решении в этом состоянии.")]
            private AiActionKind[] actions;

            [SerializeField]
            [Tooltip("Проверяемые по порядку переходы из этого состояния.")]
            private Transition[] transitions;

            public string Name => name;
            public AiActionKind[] Actions => actions;
            public Transition[] Transitions => transitions;
        }
    }
}
