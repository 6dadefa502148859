/*
 * Queues leaderboard events in memory, stores each as a JSON file in a directory, and a background
 * task posts those files to a fixed events endpoint with a bearer token. A file is deleted once
 * the server accepts it or rejects its payload outright. Enqueue only reserves a slot in the
 * shared count and queues the text. The worker writes the queue to disk before each pass over the
 * directory, so files left by an earlier run are sent as well. Dispose sets the closing flag,
 * gives the worker time to drain, then cancels it and writes any still-queued events to disk for
 * the next start.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVTATOR
{
    /// <summary>Bounded authenticated delivery with disk-backed replay retained across server restarts.</summary>
    internal sealed class LeaderboardOutbox : IDisposable
    {
        /// <summary>
        /// Cap on the shared count of queued plus stored events; once 2048 are counted, Enqueue
        /// refuses more.
        /// </summary>
        private const int MaximumEvents = 2048;
        private readonly string directory;
        private readonly Uri endpoint;
        private readonly HttpClient http;
        private readonly CancellationTokenSource stop=new CancellationTokenSource();
        private readonly ConcurrentQueue<PendingFile> pending=new ConcurrentQueue<PendingFile>();
        private readonly Task worker;
        /// <summary>
        /// Counts events queued in memory or stored on disk, seeded from the .json files present at
        /// construction.
        /// </summary>
        private int eventCount;
        private int droppedCount;
        private int failureCount;
        /// <summary>
        /// Set to 1 by Dispose and read with Volatile, so the worker stops once this is set and the
        /// count is zero.
        /// </summary>
        private int closing;

        public LeaderboardOutbox(string url,string token,string directory)
        {
            Uri configured;
            // Accepts only an absolute loopback http or https address, or https on the default
            // port for the one named host, and rejects any user info, query or fragment.
            if (!Uri.TryCreate(url,UriKind.Absolute,out configured) || ((!configured.IsLoopback || (configured.Scheme!=Uri.UriSchemeHttp && configured.Scheme!=Uri.UriSchemeHttps)) && (configured.Scheme!=Uri.UriSchemeHttps || !configured.IsDefaultPort || !string.Equals(configured.DnsSafeHost,"status.leaderboard.example",StringComparison.OrdinalIgnoreCase))) || configured.UserInfo.Length!=0 || configured.Query.Length!=0 || configured.Fragment.Length!=0) throw new ArgumentException("Leaderboard API must be loopback or the official HTTPS endpoint","url");
            endpoint=new Uri(new Uri(configured.AbsoluteUri.TrimEnd('/')+"/"),"api/v1/events");
            if (string.IsNullOrWhiteSpace(token) || token.Length<32) throw new ArgumentException("Leaderboard token is missing","token");
            this.directory=directory;
            Directory.CreateDirectory(directory);
            eventCount=Directory.GetFiles(directory,"*.json").Length;
            http=new HttpClient{Timeout=TimeSpan.FromSeconds(5)};
            http.DefaultRequestHeaders.Authorization=new AuthenticationHeaderValue("Bearer",token);
            worker=Task.Run(RunAsync);
        }

        public int PendingCount { get { return Volatile.Read(ref eventCount); } }
        public int DroppedCount { get { return Volatile.Read(ref droppedCount); } }
        public int FailureCount { get { return Volatile.Read(ref failureCount); } }

        public bool Enqueue(Guid eventId,Guid runId,JObject eventData)
        {
            // Reserves a slot before any work; with 2048 already counted, the increment gives
            // 2049, so it is undone and the event is recorded as dropped.
            if (Interlocked.Increment(ref eventCount)>MaximumEvents) { Interlocked.Decrement(ref eventCount); Interlocked.Increment(ref droppedCount); return false; }
            JObject envelope=new JObject{["serverRunId"]=runId.ToString("D"),["events"]=new JArray(eventData)};
            // The file name comes from the event id, so a repeated id maps to the same path.
            pending.Enqueue(new PendingFile(Path.Combine(directory,eventId.ToString("N")+".json"),envelope.ToString(Formatting.None)));
            return true;
        }

        private async Task RunAsync()
        {
            while (!stop.IsCancellationRequested)
            {
                PersistPending();
                bool failed=false;
                string[] files;
                // A listing failure counts as a failed pass and gets the longer 5 second wait.
                try { files=Directory.GetFiles(directory,"*.json"); } catch (Exception) { Interlocked.Increment(ref failureCount); files=Array.Empty<string>(); failed=true; }
                foreach (string filePath in files)
                {
                    if (stop.IsCancellationRequested) break;
                    try
                    {
                        string data=await File.ReadAllTextAsync(filePath,stop.Token);
                        using (StringContent body=new StringContent(data,Encoding.UTF8,"application/json"))
                        using (HttpResponseMessage response=await http.PostAsync(endpoint,body,stop.Token))
                        {
                            int status=(int)response.StatusCode;
                            // These statuses mean the payload itself is refused, so a retry cannot
                            // succeed; the file is deleted and counted as both a failure and a
                            // drop.
                            if (status==400 || status==409 || status==413 || status==415 || status==422) { Interlocked.Increment(ref failureCount); Interlocked.Increment(ref droppedCount); File.Delete(filePath); Interlocked.Decrement(ref eventCount); continue; }
                            // Other errors end this pass and leave the remaining files for the
                            // next one, 5 seconds later.
                            if (!response.IsSuccessStatusCode) { Interlocked.Increment(ref failureCount); failed=true; break; }
                            File.Delete(filePath);
                            Interlocked.Decrement(ref eventCount);
                        }
                    }
                    catch (OperationCanceledException) when (stop.IsCancellationRequested) { return; }
                    catch (Exception) { Interlocked.Increment(ref failureCount); failed=true; break; }
                }
                // During shutdown the loop ends only after everything counted has been delivered
                // or dropped; otherwise the timeout in Dispose cancels it.
                if (Volatile.Read(ref closing)!=0 && Volatile.Read(ref eventCount)==0) break;
                try { await Task.Delay(failed ? 5000 : 1000,stop.Token); }
                catch (OperationCanceledException) when (stop.IsCancellationRequested) { break; }
            }
        }

        private void PersistPending()
        {
            // Writing to a .tmp name and then moving it means a scan for *.json never sees a
            // half-written file. File.Move throws when the target exists, so a duplicate event id
            // is dropped and its slot released.
            while (pending.TryDequeue(out PendingFile item)) try
            { string temporary=item.Path+".tmp"; File.WriteAllText(temporary,item.Content,Encoding.UTF8); File.Move(temporary,item.Path); }
            catch (Exception) { Interlocked.Increment(ref failureCount); Interlocked.Increment(ref droppedCount); Interlocked.Decrement(ref eventCount); }
        }

        public void Dispose()
        {
            Volatile.Write(ref closing,1);
            // Gives the worker 2 seconds to drain on its own before cancelling in-flight requests
            // and waiting up to 6 more.
            try { if (!worker.Wait(TimeSpan.FromSeconds(2))) { stop.Cancel(); worker.Wait(TimeSpan.FromSeconds(6)); } }
            catch (AggregateException) { }
            // Writes events still held in memory to disk, so the next instance counts and sends
            // them.
            stop.Cancel(); PersistPending(); http.Dispose(); stop.Dispose();
        }

        /// <summary>
        /// Holds an event's target path and serialized envelope between Enqueue and PersistPending.
        /// </summary>
        private readonly struct PendingFile
        {
            public PendingFile(string path,string content) { Path=path; Content=content; }
            public string Path { get; } public string Content { get; }
        }
    }
}
