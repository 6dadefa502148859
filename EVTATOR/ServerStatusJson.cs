using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace EVTATOR
{
    /// <summary>
    /// JSON form of the internal status snapshot, written from its data contract.
    /// </summary>
    public static class ServerStatusJson
    {
        private static readonly DataContractJsonSerializer Serializer =
            new DataContractJsonSerializer(typeof(ServerStatusSnapshot));

        /// <summary>
        /// Fails with an error code for a missing or invalid snapshot, so only validated
        /// snapshots are ever written.
        /// </summary>
        public static bool TrySerialize(ServerStatusSnapshot snapshot, out string json, out string error)
        {
            json = null;
            if (snapshot == null || !snapshot.IsValid())
            {
                error = "status_snapshot_invalid";
                return false;
            }

            try
            {
                using (var stream = new MemoryStream())
                {
                    Serializer.WriteObject(stream, snapshot);
                    json = Encoding.UTF8.GetString(stream.ToArray());
                }
            }
            catch (Exception exception) when (exception is SerializationException || exception is InvalidOperationException)
            {
                json = null;
                error = "status_serialize_failed";
                return false;
            }

            error = null;
            return true;
        }
    }
}
