/*
 * Serializes a public status snapshot to JSON and writes it to one fixed path through an atomic
 * text writer. ArgumentException and InvalidOperationException raised inside the call become a
 * false return with an error code. Any other exception propagates to the caller.
 */
using System;

namespace EVTATOR
{
    public sealed class PublicServerStatusPublisher
    {
        readonly AtomicTextFileWriter writer;
        readonly string statusPath;
        public PublicServerStatusPublisher(string statusPath, IAtomicFileOperations fileOperations)
        {
            this.statusPath = statusPath;
            writer = new AtomicTextFileWriter(fileOperations, 8192);
        }
        public bool TryPublish(PublicServerStatusSnapshot snapshot, out string error)
        {
            try
            {
                return writer.TryWrite(statusPath, PublicServerStatusJson.Serialize(snapshot), out error);
            }
            catch (ArgumentException)
            {
                // Both caught exception types report this same code, even when the writer throws
                // them rather than the serializer.
                error = "public_status_serialize_failed";
                return false;
            }
            catch (InvalidOperationException)
            {
                error = "public_status_serialize_failed";
                return false;
            }
        }
    }
}
