/*
 * Carries a player's group roster as a Netcode RPC: the owner's session id plus as many mate ids
 * as the 128-byte fixed list can hold. Serialize writes the owner id, a one-byte count and then
 * each mate id. Deserialize reads them back in that same order. On receipt, the executor turns
 * each message into a request-component entity that other systems can pick up.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    /// <summary>Roster of a player's group: the owner's session id and the
    /// session ids of its group mates.  Ids beyond the list's capacity are
    /// read and dropped.</summary>
    [BurstCompile]
    public struct GroupMateRosterRpc : IComponentData, IRpcCommandSerializer<GroupMateRosterRpc>
    {
        public uint OwnerSessionId;
        public FixedList128Bytes<uint> MateSessionIds;

        public void Serialize(ref DataStreamWriter writer, in RpcSerializerState state,
            in GroupMateRosterRpc data)
        {
            writer.WriteUInt(data.OwnerSessionId);
            // The count travels in a single byte, which is enough because a 128-byte list of uints
            // holds far fewer than 256 entries.
            writer.WriteByte((byte)data.MateSessionIds.Length);
            for (int i = 0; i < data.MateSessionIds.Length; i++)
                writer.WriteUInt(data.MateSessionIds[i]);
        }

        public void Deserialize(ref DataStreamReader reader, in RpcDeserializerState state,
            ref GroupMateRosterRpc data)
        {
            data.OwnerSessionId = reader.ReadUInt();
            var count = reader.ReadByte();
            // Clearing first keeps ids left over from an earlier value in data from mixing into
            // this roster.
            data.MateSessionIds.Clear();
            for (int i = 0; i < count; i++)
            {
                // Every announced id is read, even one that is then dropped, so the reader ends
                // exactly where the writer stopped.
                var mate = reader.ReadUInt();
                if (data.MateSessionIds.Length < data.MateSessionIds.Capacity)
                    data.MateSessionIds.Add(mate);
            }
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(RpcExecutor.ExecuteDelegate))]
        private static void InvokeExecute(ref RpcExecutor.Parameters parameters)
        {
            RpcExecutor.ExecuteCreateRequestComponent<GroupMateRosterRpc, GroupMateRosterRpc>(
                ref parameters);
        }

        static readonly PortableFunctionPointer<RpcExecutor.ExecuteDelegate>
            InvokeExecuteFunctionPointer =
            new PortableFunctionPointer<RpcExecutor.ExecuteDelegate>(InvokeExecute);

        public PortableFunctionPointer<RpcExecutor.ExecuteDelegate> CompileExecute()
        {
            return InvokeExecuteFunctionPointer;
        }
    }
}
