/*
 * Flattens an AiBehaviorDefinition into a read-only blob whose root holds a schema version, an
 * initial state index and a nested array of states. Each state carries its actions and
 * transitions, and each transition carries its conditions. Every nested array is allocated inside
 * the same BlobBuilder, so all offsets resolve within one memory block. The builder is temporary,
 * and the finished blob is copied into persistent memory that outlives this call.
 */
using System;
using Unity.Entities;

namespace EVTATOR
{
    /// <summary>
    /// Builds an immutable blob from AI authoring data.
    /// </summary>
    public static class AiBehaviorBlobBuilder
    {
        /// <summary>
        /// Written into the SchemaVersion field of every blob this builder produces.
        /// </summary>
        public const int CurrentSchemaVersion = 1;

        public static BlobAssetReference<AiBehaviorBlob> Build(AiBehaviorDefinition definition)
        {
            // The 64 KiB initial chunk is a starting size, and the builder can add chunks as it
            // grows. The using declaration disposes the builder after the persistent copy is made
            // at the end.
            using var builder = new BlobBuilder(
                Unity.Collections.Allocator.Temp,
                initialChunkSize: 64 * 1024);
            ref var root = ref builder.ConstructRoot<AiBehaviorBlob>();
            root.SchemaVersion = CurrentSchemaVersion;
            root.InitialStateIndex = definition.InitialStateIndex;

            var states = definition.States;
            // States is used without a null fallback, so the definition must supply an array. The
            // nested arrays below fall back to empty arrays instead.
            var stateArray = builder.Allocate(ref root.States, states.Length);

            for (var stateIndex = 0; stateIndex < states.Length; stateIndex++)
            {
                var state = states[stateIndex];
                // A null Actions array becomes a zero-length blob array, so readers always find a
                // valid array.
                var actions = state.Actions ?? Array.Empty<AiActionKind>();
                var actionArray = builder.Allocate(ref stateArray[stateIndex].Actions, actions.Length);
                for (var actionIndex = 0; actionIndex < actions.Length; actionIndex++)
                {
                    actionArray[actionIndex] = new AiBehaviorBlob.Action
                    {
                        Kind = actions[actionIndex]
                    };
                }

                var transitions = state.Transitions ?? Array.Empty<AiBehaviorDefinition.Transition>();
                var transitionArray = builder.Allocate(
                    ref stateArray[stateIndex].Transitions,
                    transitions.Length);

                for (var transitionIndex = 0; transitionIndex < transitions.Length; transitionIndex++)
                {
                    var transition = transitions[transitionIndex];
                    // The destination index is copied unchanged. This method does not check it
                    // against the number of states.
                    transitionArray[transitionIndex].DestinationStateIndex =
                        transition.DestinationStateIndex;

                    var conditions = transition.Conditions
                        ?? Array.Empty<AiBehaviorDefinition.Condition>();
                    var conditionArray = builder.Allocate(
                        ref transitionArray[transitionIndex].Conditions,
                        conditions.Length);

                    for (var conditionIndex = 0; conditionIndex < conditions.Length; conditionIndex++)
                    {
                        var condition = conditions[conditionIndex];
                        // The bool Negate is stored as a byte, 1 for true and 0 for false.
                        conditionArray[conditionIndex] = new AiBehaviorBlob.Condition
                        {
                            Kind = condition.Kind,
                            Negate = condition.Negate ? (byte)1 : (byte)0,
                            Value = condition.Value
                        };
                    }
                }
            }

            // Copies the blob into Persistent memory, and the caller holds the returned reference.
            return builder.CreateBlobAssetReference<AiBehaviorBlob>(Unity.Collections.Allocator.Persistent);
        }
    }
}
