/*
 * Collects a web response body into a fixed-size buffer and stops the download once the body would
 * exceed the byte limit, exposing the received bytes as UTF-8 text.
 */
namespace EVTATOR
{
    using System;
    using System.Text;
    using UnityEngine.Networking;

    public sealed class BoundedDownloadHandler : DownloadHandlerScript
    {
        private readonly int maximumBytes;
        private readonly byte[] bytes;
        private int length;
        private bool exceeded;

        /// <summary>
        /// The base gets a 1024-byte preallocated chunk buffer, and the full limit-sized buffer is
        /// allocated up front.
        /// </summary>
        public BoundedDownloadHandler(int maximumBytes) : base(new byte[1024])
        {
            this.maximumBytes = maximumBytes;
            if (maximumBytes <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(maximumBytes));
            }
            bytes = new byte[maximumBytes];
        }

        public bool Exceeded => exceeded;

        public string Text => Encoding.UTF8.GetString(bytes, 0, length);

        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            if (data == null || dataLength <= 0)
            {
                return true;
            }
            // A chunk that would overflow is dropped whole, and returning false aborts the
            // request. Example: with a 4096 limit, 4000 bytes stored and a 200-byte chunk,
            // Exceeded becomes true and Text still decodes the first 4000 bytes.
            if (length + dataLength > maximumBytes)
            {
                exceeded = true;
                return false;
            }
            Buffer.BlockCopy(data, 0, bytes, length, dataLength);
            length += dataLength;
            return true;
        }
    }
}
