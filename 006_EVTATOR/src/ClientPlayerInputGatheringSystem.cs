using Unity.Entities;
using Unity.NetCode;
using UnityEngine;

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

        protected override void OnUpdate()
        {
        }
    }
}
