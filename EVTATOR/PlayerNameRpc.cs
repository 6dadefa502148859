/*
 * RPC carrying a player name, client version, arena id, group key, credential and a team-change
 * byte.
 */
using System.Security.Cryptography;
using Unity.Entities;
using Unity.NetCode;
using Unity.Burst;
using Unity.Collections;

namespace EVTATOR
{
    public struct PlayerNameRpc : IRpcCommand
    {
        public FixedString64Bytes Name;
        public FixedString64Bytes ClientVersion;
        public FixedString128Bytes ArenaId;
        public FixedString64Bytes GroupKey;
        public FixedString64Bytes Credential;
        public byte RequestTeamChange;
    }
}
