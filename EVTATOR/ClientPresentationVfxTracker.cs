/*
 * Tracks presentation targets across frames to detect damage and disappearance. Each frame the
 * caller runs BeginFrame, then ObserveTarget for every target still present, then
 * CollectDestroyedAsteroids. Any tracked target not observed since BeginFrame is dropped, and
 * asteroids among them are reported with their last position and definition id.
 */
using System.Collections.Generic;
using Unity.Entities;
using Unity.Mathematics;

namespace EVTATOR
{
    public sealed class ClientPresentationVfxTracker
    {
        private struct TargetState
        {
            public float3 Position;
            public float Health;
            public global::EVTATOR.DestructionTargetKind TargetKind;
            public Unity.Collections.FixedString64Bytes DefinitionId;
        }

        /// <summary>
        /// Health must fall by more than this amount to count as damage: a drop from 50 to 49.99995
        /// is ignored, while a drop from 50 to 49.9 is reported.
        /// </summary>
        private const float HealthComparisonTolerance = 0.0001f;
        private readonly Dictionary<Entity, TargetState> targets = new Dictionary<Entity, TargetState>();
        private readonly HashSet<Entity> observedThisFrame = new HashSet<Entity>();
        private readonly List<Entity> staleTargets = new List<Entity>();

        public int TrackedTargetCount => targets.Count;

        public void BeginFrame()
        {
            observedThisFrame.Clear();
        }

        public bool ObserveTarget(Entity entity, global::EVTATOR.DestructionTargetKind targetKind, float3 position, float health)
        {
            // Delegates with a default definition id, so targets observed through this overload
            // carry a default DefinitionId when collected.
            return ObserveTarget(entity, targetKind, position, health, default);
        }

        public bool ObserveTarget(
            Entity entity,
            global::EVTATOR.DestructionTargetKind targetKind,
            float3 position,
            float health,
            Unity.Collections.FixedString64Bytes definitionId)
        {
            observedThisFrame.Add(entity);
            // A first sighting has no previous state, so it never reports damage. A health rise is
            // not damage either, but it still replaces the stored value.
            bool damaged = targets.TryGetValue(entity, out TargetState previous) &&
                health < previous.Health - HealthComparisonTolerance;
            targets[entity] = new TargetState
            {
                Position = position,
                Health = health,
                TargetKind = targetKind,
                DefinitionId = definitionId
            };
            return damaged;
        }

        public void CollectDestroyedAsteroids(List<float3> destroyedPositions)
        {
            staleTargets.Clear();
            // Removal happens after the loop because the Dictionary can't change during
            // enumeration.
            foreach (KeyValuePair<Entity, TargetState> pair in targets)
            {
                if (!observedThisFrame.Contains(pair.Key))
                {
                    // Non-asteroid targets are still dropped from tracking; they are just not
                    // reported.
                    if (pair.Value.TargetKind == global::EVTATOR.DestructionTargetKind.Asteroid)
                        destroyedPositions.Add(pair.Value.Position);
                    staleTargets.Add(pair.Key);
                }
            }

            for (int i = 0; i < staleTargets.Count; i++)
                targets.Remove(staleTargets[i]);
        }

        /// <summary>
        /// Same pass as the position overload, but each entry also carries the stored definition
        /// id. Both overloads remove the entries they report, so running both in one frame leaves
        /// the second one with nothing to report.
        /// </summary>
        public void CollectDestroyedAsteroids(List<DestroyedPresentationTarget> destroyedTargets)
        {
            staleTargets.Clear();
            foreach (KeyValuePair<Entity, TargetState> pair in targets)
            {
                if (!observedThisFrame.Contains(pair.Key))
                {
                    if (pair.Value.TargetKind == global::EVTATOR.DestructionTargetKind.Asteroid)
                    {
                        destroyedTargets.Add(new DestroyedPresentationTarget
                        {
                            Position = pair.Value.Position,
                            DefinitionId = pair.Value.DefinitionId
                        });
                    }
                    staleTargets.Add(pair.Key);
                }
            }

            for (int i = 0; i < staleTargets.Count; i++)
                targets.Remove(staleTargets[i]);
        }

        public void Reset()
        {
            targets.Clear();
            observedThisFrame.Clear();
            staleTargets.Clear();
        }
    }
}
