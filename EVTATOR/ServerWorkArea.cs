/*
 * Holds shared server-side state: a holder object that persists across scene loads, and a map from
 * integer keys to player game objects. Init creates both, but only on its first call.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EVTATOR
{
    public static class ServerWorkArea
    {
        public static GameObject ServerWorkAreaHolder;

        public static Dictionary<int, GameObject> PlayerObjects;

        public static void Init()
        {
            if (ServerWorkAreaHolder != null)
            {
                return;
            }

            ServerWorkAreaHolder = new GameObject() {name = "ServerWorkArea"};
            Object.DontDestroyOnLoad(ServerWorkAreaHolder);

            PlayerObjects = new Dictionary<int, GameObject>();
        }
    }
}
