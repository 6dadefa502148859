using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using UnityEngine;
using UnityEngine.EventSystems;

namespace EVTATOR
{
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation)]
    [UpdateInGroup(typeof(GhostInputSystemGroup))]
    public partial class ClientPlayerInputGatheringSystem : SystemBase
    {
        private Camera mainCamera;
        private Entity uiInputRequestEntity;

        [UnityEngine.Scripting.Preserve]
        protected override void OnCreate()
        {
            // Created once here, so the request entity exists before the first in-game update.
            uiInputRequestEntity = EntityManager.CreateEntity(typeof(ClientUiInputRequest));
            EntityManager.SetName(uiInputRequestEntity, "Client UI Input Request");
            // Updates are skipped until some connection carries NetworkStreamInGame; OnCreate
            // still runs beforehand.
            RequireForUpdate<NetworkStreamInGame>();
        }

        /// <summary>
        /// Samples the client actions into the locally owned ship's input once a frame. Events
        /// are set afresh each frame, so a toggle reaches the server for one tick. A focused text
        /// field holds the keyboard; settings, menus and rebinding hold all gameplay input. A
        /// fire-control toggle asked for by the UI is consumed here even while typing.
        /// </summary>
        protected override void OnUpdate()
        {
            var request = EntityManager.GetComponentData<ClientUiInputRequest>(uiInputRequestEntity);
            bool uiToggleRequested = request.ToggleFireControlMode;
            if (uiToggleRequested)
            {
                request.ToggleFireControlMode = false;
                EntityManager.SetComponentData(uiInputRequestEntity, request);
            }

            bool gameplayBlocked = ClientInputActions.GameplayBlocked
                || ClientInputActions.IsRebinding
                || ClientInputActions.RebindInputConsumedThisFrame;
            GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            bool keyboardBlocked = gameplayBlocked || ClientPlayerInputSampling.IsGameplayKeyboardBlocked(
                ClientPlayerInputSampling.IsGameplayHotkeyBlocked(selected),
                request.BlocksGameplayKeyboard);
            Vector2 move = ClientInputActions.Move.ReadValue<Vector2>();
            float2 movement = ClientPlayerInputSampling.CalculateMovement(
                move.x < 0f, move.x > 0f, move.y < 0f, move.y > 0f, keyboardBlocked);
            bool toggle = ClientPlayerInputSampling.ShouldToggleFireControlMode(
                ClientInputActions.FireMode.WasPressedThisFrame(), keyboardBlocked, uiToggleRequested);
            bool fire = !gameplayBlocked && ClientInputActions.Fire.ReadValue<float>() > 0f;
            if (mainCamera == null)
            {
                mainCamera = Camera.main;
            }
            // Without a camera, or with a ray that misses the plane, the last aim point is kept.
            Vector2 aim = default;
            bool hasAim = !gameplayBlocked && CameraProjectionMath.TryScreenPointToPlane(
                mainCamera,
                ClientInputActions.Aim.ReadValue<Vector2>(),
                CameraProjectionMath.GameplayPlaneZ,
                out aim);

            foreach (var input in SystemAPI.Query<RefRW<NetworkPlayerInput>>().WithAll<ShipTag, GhostOwnerIsLocal>())
            {
                var sample = new NetworkPlayerInput
                {
                    Move = movement,
                    AimWorldPosition = hasAim ? new float2(aim.x, aim.y) : input.ValueRO.AimWorldPosition,
                    Fire = fire,
                };
                if (toggle)
                {
                    sample.ToggleFireControlMode.Set();
                }
                input.ValueRW = sample;
            }
        }
    }
}
