// Part of the Unity stand-in: UnityEngine.Networking web requests over .NET's HttpClient, real HTTP (see README, stubs/).
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public abstract class DownloadHandler : IDisposable
    {
        /// <summary>Takes a received chunk; false aborts the download.</summary>
        internal abstract bool Receive(byte[] data, int dataLength);

        internal abstract byte[] ReceiveBuffer { get; }

        /// <summary>
        /// Does nothing in this stub, while Unity's DownloadHandler.Dispose releases the resources
        /// the handler uses.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>A handler that gets the body chunk by chunk through ReceiveData, the chunks read into its pre-allocated buffer.</summary>
    public abstract class DownloadHandlerScript : DownloadHandler
    {
        private readonly byte[] preallocatedBuffer;

        protected DownloadHandlerScript(byte[] preallocatedBuffer)
        {
            this.preallocatedBuffer = preallocatedBuffer ?? throw new ArgumentNullException(nameof(preallocatedBuffer));
        }

        internal override byte[] ReceiveBuffer => preallocatedBuffer;

        internal override bool Receive(byte[] data, int dataLength) => ReceiveData(data, dataLength);

        protected virtual bool ReceiveData(byte[] data, int dataLength) => true;
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        private readonly Task task;

        internal UnityWebRequestAsyncOperation(Task task)
        {
            this.task = task;
        }

        internal override bool IsDone => task.IsCompleted;
    }

    /// <summary>One HTTP request, sent on a background task; a routine yields on its operation until it is done.</summary>
    public sealed class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";

        public enum Result
        {
            InProgress = 0,
            Success = 1,
            ConnectionError = 2,
            ProtocolError = 3,
            DataProcessingError = 4
        }

        private static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        private readonly HttpRequestMessage message;
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        private bool sent;

        public UnityWebRequest(string url, string method)
        {
            message = new HttpRequestMessage(new HttpMethod(method), url);
        }

        public DownloadHandler downloadHandler { get; set; }

        /// <summary>Seconds before the request is aborted; 0 waits for ever.</summary>
        public int timeout { get; set; }

        public Result result { get; private set; } = Result.InProgress;

        public void SetRequestHeader(string name, string value)
        {
            if (!message.Headers.TryAddWithoutValidation(name, value))
            {
                throw new ArgumentException($"Cannot set header '{name}'.", nameof(name));
            }
        }

        /// <summary>Sends the request; a second send throws InvalidOperationException, as in Unity.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (sent)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; its method cannot be called again.");
            }

            sent = true;
            if (timeout > 0)
            {
                cancellation.CancelAfter(TimeSpan.FromSeconds(timeout));
            }

            return new UnityWebRequestAsyncOperation(Task.Run(RunAsync));
        }

        private async Task RunAsync()
        {
            try
            {
                using HttpResponseMessage response = await Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, cancellation.Token).ConfigureAwait(false);
                if (downloadHandler != null)
                {
                    using var body = await response.Content.ReadAsStreamAsync(cancellation.Token).ConfigureAwait(false);
                    byte[] buffer = downloadHandler.ReceiveBuffer;
                    int read;
                    while ((read = await body.ReadAsync(buffer, 0, buffer.Length, cancellation.Token).ConfigureAwait(false)) > 0)
                    {
                        // Here the handler gets each chunk on a thread-pool thread, while Unity
                        // calls a DownloadHandlerScript's ReceiveData on the main thread; a false
                        // return ends the read and leaves DataProcessingError.
                        if (!downloadHandler.Receive(buffer, read))
                        {
                            result = Result.DataProcessingError;
                            return;
                        }
                    }
                }

                result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
            }
            catch (OperationCanceledException)
            {
                result = Result.ConnectionError;
            }
            catch (Exception exception) when (exception is HttpRequestException || exception is System.IO.IOException || exception is InvalidOperationException)
            {
                result = Result.ConnectionError;
            }
        }

        public void Dispose()
        {
            cancellation.Cancel();
            message.Dispose();
            downloadHandler?.Dispose();
        }
    }
}
