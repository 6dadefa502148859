/*
 * Serializes a server status snapshot and writes it atomically to one fixed path.
 */
using System;

namespace EVTATOR
{
    public sealed class ServerStatusPublisher
    {
        readonly AtomicTextFileWriter writer;
        readonly string statusPath;
        public ServerStatusPublisher(string statusPath, IAtomicFileOperations fileOperations)
        {
            this.statusPath = statusPath;
            writer = new AtomicTextFileWriter(fileOperations, 16384);
        }
        public bool TryPublish(ServerStatusSnapshot snapshot, out string error)
        {
            // On a serialization failure the serializer's own error is passed through and no write
            // happens.
            if (!ServerStatusJson.TrySerialize(snapshot, out var text, out error)) return false;
            return writer.TryWrite(statusPath, text, out error);
        }
    }
}
