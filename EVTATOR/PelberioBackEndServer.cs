using System.Net;
using Unity.Entities;
using Unity.NetCode;
using UnityEngine;

namespace EVTATOR
{
    public class PelberioBackEndServer : MonoBehaviour
    {
        public VersionConfigSO VersionConfigRef;

        public bool DebugForceLocalHost = false;
        public string DebugOverrideLocalHostIp = "127.0.0.1";
        
        private void Awake()
        {
            if (World.DefaultGameObjectInjectionWorld is not null)
            {
                ListenForNetworkConnections();
                ServerWorkArea.Init();
            }
        }

        private void ListenForNetworkConnections()
        {
            World world = World.DefaultGameObjectInjectionWorld;

#if LIVE_BUILD
            ListenForNetworkConnection(world, IPAddress.Any.ToString(), ushort.Parse(VersionConfigRef.ServerPort));
#else
    #if DEBUG_FORCE_LOCALHOST
            ListenForNetworkConnection(world, DebugOverrideLocalHostIp, ushort.Parse(VersionConfigRef.ServerPort));
    #else
            ListenForNetworkConnection(world, IPAddress.Loopback.ToString(), ushort.Parse(VersionConfigRef.ServerPort));
    #endif
#endif
        }

        private static void ListenForNetworkConnection(World world, string ip, ushort port)
        {
            NetworkEndpoint endpoint = NetworkEndpoint.Parse(ip, port);

            EntityQuery networkConfigQuery = world.EntityManager.CreateEntityQuery(typeof(NetworkStreamDriver));
            NetworkStreamDriver networkStreamDriver = networkConfigQuery.GetSingleton<NetworkStreamDriver>();
            networkStreamDriver.Listen(endpoint);
            
            Debug.Log($"Created Server ::: Port is {port}");
        }
    }
}
