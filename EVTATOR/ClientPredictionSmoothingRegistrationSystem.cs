/*
 * Registers the default translation smoothing action for LocalTransform with the client's
 * prediction smoothing singleton, once, on the first update after that singleton exists.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Physics;
using Unity.Transforms;
using UnityEngine;

namespace EVTATOR
{
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation)]
    [UpdateInGroup(typeof(InitializationSystemGroup))]
    public partial struct ClientPredictionSmoothingRegistrationSystem : ISystem
    {
        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<GhostPredictionSmoothing>();
        }

        public void OnUpdate(ref SystemState state)
        {
            SystemAPI.GetSingleton<GhostPredictionSmoothing>()
                .RegisterSmoothingAction<LocalTransform, DefaultSmoothingActionUserParams>(
                    state.EntityManager,
                    DefaultTranslationSmoothingAction.Action);
            // Disabling after one run keeps the action from being registered again every frame.
            state.Enabled = false;
        }
    }
}
