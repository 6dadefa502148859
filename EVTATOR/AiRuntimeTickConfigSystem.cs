/*
 * Publishes the server's simulation tick rate once by creating an entity holding
 * AiRuntimeTickConfig on the first update, then stops itself; if that config already exists it
 * only disables.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.NetCode;
using Unity.Mathematics;

namespace EVTATOR
{
    /// <summary>
    /// Publishes the simulation tick rate into a config entity for the AI runtime
    /// once, then disables itself.
    /// </summary>
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(InitializationSystemGroup))]
    public partial struct AiRuntimeTickConfigSystem : ISystem
    {
        public void OnCreate(ref SystemState state)
        {
        }

        public void OnUpdate(ref SystemState state)
        {
            if (SystemAPI.HasSingleton<AiRuntimeTickConfig>())
            {
                state.Enabled = false;
                return;
            }

            // When no ClientServerTickRate singleton exists, tickRate stays default and
            // ResolveDefaults fills its unset fields.
            SystemAPI.TryGetSingleton<ClientServerTickRate>(out var tickRate);
            tickRate.ResolveDefaults();
            var entity = state.EntityManager.CreateEntity();
            state.EntityManager.AddComponentData(entity, new AiRuntimeTickConfig
            {
                SimulationTickRate = (uint)math.max(1, tickRate.SimulationTickRate)
            });
            // Disabling after creation makes the entity be created only once per world.
            state.Enabled = false;
        }
    }
}
