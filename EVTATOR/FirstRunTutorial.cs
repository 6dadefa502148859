/*
 * Tracks the first-run tutorial as a one-way sequence of steps and keeps it in PlayerPrefs.
 * Gameplay code reports actions to FirstRunTutorialProgress, whose observe methods each advance
 * only from the one step they expect, so repeated or out-of-order reports change nothing.
 * FirstRunTutorialStorage supplies the starting step and the panel's expanded flag, and writes
 * both back to disk as soon as they are saved.
 */
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Declaration order matters: EnterArena and ObserveUpgradeApplied compare steps with &lt; and
    /// &gt;=, and storage saves each step as its int value, so reordering or inserting members
    /// changes both those comparisons and the meaning of saved progress.
    /// </summary>
    public enum FirstRunTutorialStep
    {
        HubControls,
        HubConnect,
        ArenaDestroyAsteroid,
        ArenaCollectResource,
        ArenaMineForUpgrade,
        ArenaApplyUpgrade,
        Complete
    }

    /// <summary>
    /// Event-driven first-run tutorial state; gameplay components report concrete
    /// player actions to advance it.
    /// </summary>
    public sealed class FirstRunTutorialProgress
    {
        /// <summary>
        /// Any step is taken as given; out-of-range stored values are clamped in LoadStep before
        /// they reach here.
        /// </summary>
        public FirstRunTutorialProgress(FirstRunTutorialStep step)
        {
            Step = step;
        }

        public FirstRunTutorialStep Step { get; private set; }

        public void ObserveHubMovement(bool moved)
        {
            if (Step == FirstRunTutorialStep.HubControls && moved)
                Step = FirstRunTutorialStep.HubConnect;
        }

        public void EnterArena()
        {
            // Only moves forward, so a player already past the asteroid step keeps their progress
            // when entering the arena again.
            if (Step < FirstRunTutorialStep.ArenaDestroyAsteroid)
                Step = FirstRunTutorialStep.ArenaDestroyAsteroid;
        }

        public void ObserveAsteroidDestroyed()
        {
            if (Step == FirstRunTutorialStep.ArenaDestroyAsteroid)
                Step = FirstRunTutorialStep.ArenaCollectResource;
        }

        public void ObserveResourceCollected()
        {
            if (Step == FirstRunTutorialStep.ArenaCollectResource)
                Step = FirstRunTutorialStep.ArenaMineForUpgrade;
        }

        public void ObserveUpgradeAvailable()
        {
            if (Step == FirstRunTutorialStep.ArenaMineForUpgrade)
                Step = FirstRunTutorialStep.ArenaApplyUpgrade;
        }

        public void ObserveUpgradeApplied()
        {
            // Finishes from any arena step, so applying an upgrade early skips the remaining arena
            // steps; hub steps are left unchanged.
            if (Step >= FirstRunTutorialStep.ArenaDestroyAsteroid &&
                Step < FirstRunTutorialStep.Complete)
                Step = FirstRunTutorialStep.Complete;
        }
    }

    public static class FirstRunTutorialStorage
    {
        private const string StepPreference = "evtator.ui.tutorial.step";
        private const string HiddenPreference = "evtator.ui.tutorial.hidden";
        private const string ExistingPlayerNamePreference = "connection.playerName";

        public static FirstRunTutorialStep LoadStep()
        {
            // On the first load the chosen step is written back, so every later load takes the
            // stored-value path below.
            if (!PlayerPrefs.HasKey(StepPreference))
            {
                // A stored player name means this is not a new player, so the tutorial
                // starts complete and collapsed.
                var existing = !string.IsNullOrWhiteSpace(PlayerPrefs.GetString(ExistingPlayerNamePreference, string.Empty));
                var step = existing ? FirstRunTutorialStep.Complete : FirstRunTutorialStep.HubControls;
                SaveStep(step);
                if (existing)
                    SaveExpanded(false);
                return step;
            }

            // Clamps a stored value that lies outside the enum, so 9 becomes Complete and -1
            // becomes HubControls.
            return (FirstRunTutorialStep)Mathf.Clamp(
                PlayerPrefs.GetInt(StepPreference), (int)FirstRunTutorialStep.HubControls,
                (int)FirstRunTutorialStep.Complete);
        }

        public static void SaveStep(FirstRunTutorialStep step)
        {
            PlayerPrefs.SetInt(StepPreference, (int)step);
            PlayerPrefs.Save();
        }

        public static bool LoadExpanded()
        {
            // A missing key reads as 0, so the panel starts expanded; 1 means collapsed.
            return PlayerPrefs.GetInt(HiddenPreference, 0) == 0;
        }

        public static void SaveExpanded(bool expanded)
        {
            PlayerPrefs.SetInt(HiddenPreference, expanded ? 0 : 1);
            PlayerPrefs.Save();
        }
    }
}
