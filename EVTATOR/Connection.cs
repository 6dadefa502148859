/*
 * Turns connection progress and failures into UI status text keys, and fetches the arena catalog.
 * ConnectionAttemptWatchdog times the stage currently awaited and names the timeout message for
 * it. ConnectionFailureMessages maps a disconnect reason to a message key. HttpArenaCatalogSource
 * downloads the catalog over HTTP and hands it to the caller only after it parses and verifies
 * against the given public key.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using Unity.Entities;
using Unity.Networking.Transport;
using Unity.NetCode;
using EVTATOR.UI;
using UnityEngine;
using UnityEngine.Networking;

namespace EVTATOR {
    /// <summary>
    /// Holds at most one pending wait. Begin overwrites any earlier stage and start time. Stop only
    /// clears IsWaiting, so Stage and StartedAt keep their last values.
    /// </summary>
    public sealed class ConnectionAttemptWatchdog {
        public const double ResponseTimeoutSeconds = 30.0;
        public const double SessionTimeoutSeconds = 60.0;
        public bool IsWaiting { get; private set; }
        public ConnectionStatusStage Stage { get; private set; }
        public double StartedAt { get; private set; }

        public void Begin(ConnectionStatusStage stage, double now) {
            Stage = stage;
            StartedAt = now;
            IsWaiting = true;
        }

        public void Stop() {
            IsWaiting = false;
        }

        /// <summary>
        /// Session waits get 60 seconds and every other stage gets 30. For example, Begin(Session,
        /// 10.0) expires at now = 70.0, while Begin(Admission, 10.0) expires at 40.0. Both times
        /// must come from the same clock, since only their difference is used.
        /// </summary>
        public bool HasExpired(double now) {
            if (!IsWaiting)
                return false;
            double timeout = Stage == ConnectionStatusStage.Session
                ? SessionTimeoutSeconds : ResponseTimeoutSeconds;
            return now - StartedAt >= timeout;
        }

        /// <summary>
        /// Admission and Recovery share one message. Any stage not listed falls back to the
        /// transport timeout text.
        /// </summary>
        public UiTextKey TimeoutKey {
            get {
                switch (Stage) {
                case ConnectionStatusStage.AccessKey:
                    return UiTextKey.StatusAccessCheckTimeout;
                case ConnectionStatusStage.Admission:
                case ConnectionStatusStage.Recovery:
                    return UiTextKey.StatusAdmissionTimeout;
                case ConnectionStatusStage.Session:
                    return UiTextKey.StatusSessionLoadTimeout;
                default:
                    return UiTextKey.StatusTransportTimeout;
                }
            }
        }
    }

    public static class ConnectionFailureMessages {
        /// <summary>
        /// Reasons outside the library's named cases are matched through these constants, so they
        /// get their own messages instead of the server-unavailable default.
        /// </summary>
        private const NetworkStreamDisconnectReason AuthenticationTimeout = (NetworkStreamDisconnectReason)100;
        private const NetworkStreamDisconnectReason AccessKeyRejected = (NetworkStreamDisconnectReason)101;
        private const NetworkStreamDisconnectReason AccessKeyTimeout = (NetworkStreamDisconnectReason)102;

        public static UiTextKey ForDisconnect(NetworkStreamDisconnectReason reason) {
            switch (reason) {
            case NetworkStreamDisconnectReason.Timeout:
                return UiTextKey.StatusTransportTimeout;
            case NetworkStreamDisconnectReason.MaxConnectionAttempts:
                return UiTextKey.StatusTransportTimeout;
            case AuthenticationTimeout:
                return UiTextKey.StatusHandshakeTimeout;
            case AccessKeyTimeout:
                return UiTextKey.StatusAccessCheckTimeout;
            case NetworkStreamDisconnectReason.AuthenticationFailure:
                return UiTextKey.StatusSecureConnectionFailed;
            case NetworkStreamDisconnectReason.BadProtocolVersion:
            case NetworkStreamDisconnectReason.InvalidRpc:
            case NetworkStreamDisconnectReason.ProtocolError:
                return UiTextKey.StatusConnectionProtocolRejected;
            case AccessKeyRejected:
                return UiTextKey.StatusServerRejectedConnection;
            case NetworkStreamDisconnectReason.ClosedByRemote:
                return UiTextKey.StatusConnectionClosedByServer;
            // Any reason not listed above reads as server unavailable.
            default:
                return UiTextKey.StatusServerUnavailable;
            }
        }
    }

    public sealed class HttpArenaCatalogSource : IArenaCatalogSource {
        private readonly string url;
        private readonly string publicKeyJson;

        public HttpArenaCatalogSource(string url, string publicKeyJson) {
            this.url = url;
            this.publicKeyJson = publicKeyJson;
        }

        /// <summary>
        /// Coroutine that calls completed once: with the verified snapshot and the downloaded text
        /// on success, or with (null, null) on any failure. Failures include the request throwing
        /// InvalidOperationException on send, the transfer failing or exceeding its 5-second
        /// timeout, the handler reporting its 16 MiB bound exceeded, or TryParseSigned rejecting
        /// the body.
        /// </summary>
        public IEnumerator Fetch(Action<ArenaCatalogSnapshot, string> completed) {
            using (var request = new UnityWebRequest(url, UnityWebRequest.kHttpVerbGET)) {
                BoundedDownloadHandler download = new BoundedDownloadHandler(16 * 1024 * 1024);
                request.downloadHandler = download;
                request.timeout = 5;
                request.SetRequestHeader("Accept", "application/json");
                UnityWebRequestAsyncOperation operation;
                try {
                    operation = request.SendWebRequest();
                } catch (InvalidOperationException) {
                    completed(null, null);
                    yield break;
                }
                yield return operation;
                ArenaCatalogSnapshot signed;
                string canonical;
                if (request.result == UnityWebRequest.Result.Success &&
                    !download.Exceeded &&
                    ArenaCatalogJson.TryParseSigned(download.Text, publicKeyJson,
                        out signed, out canonical)) {
                    // The caller receives the downloaded text as it arrived, not the canonical
                    // output of the parse.
                    completed(signed, download.Text);
                } else {
                    completed(null, null);
                }
            }
        }
    }
}
