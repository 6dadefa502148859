/*
 * Keeps the server's public-access policy in an ECS singleton whose struct holds only a reference
 * to a hidden ScriptableObject. The allowlist, fingerprint secret, limits and rate limiters
 * therefore live on one runtime object that every copy of the component reaches. A policy is built
 * either from a runtime configuration or as a default invite-only policy with an empty allowlist.
 * Dispose wipes the secret and destroys the runtime object. PublicServerRateLimitDecision is the
 * immutable outcome of a limiter call, carrying the reason plus the count and limit reported in
 * security records.
 */
using System;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;
using UnityEngine;
using Object = UnityEngine.Object;

namespace EVTATOR
{
    /// <summary>
    /// Server-world policy singleton.
    ///
    /// The managed allowlist collection is retained outside ECS instead of being
    /// copied into a buffer.
    /// </summary>
    public struct PublicServerPolicyState : IComponentData
    {
        /// <summary>
        /// Every copy of the component, including copies returned by GetComponentData, refers to
        /// this one runtime object, so changes made through any copy, such as replacing the
        /// allowlist, are seen by all.
        /// </summary>
        UnityObjectRef<RuntimeState> Runtime;

        public PublicServerPolicyState(PublicServerServerRuntimeConfiguration configuration)
        {
            // The runtime object must exist before Initialize, which fills every property from the
            // configuration.
            Runtime = CreateRuntime();
            Runtime.Value.Initialize(configuration);
        }

        /// <summary>
        /// The default policy is invite-only with an empty allowlist and empty names and paths; its
        /// secret, security limits, certificate window and limiters are left unset.
        /// </summary>
        public static PublicServerPolicyState CreateDefault()
        {
            var state = new PublicServerPolicyState { Runtime = CreateRuntime() };
            state.Runtime.Value.Initialize();
            return state;
        }

        public string AllowlistPath => Runtime.Value.AllowlistPath;
        public PublicServerAccessMode AccessMode => Runtime.Value.AccessMode;
        public string ServerName => Runtime.Value.ServerName;
        public string ReloadMarkerPath => Runtime.Value.ReloadMarkerPath;

            /// <summary>
            /// The internal setter replaces the snapshot on the shared runtime object, so every
            /// copy of the policy sees the new allowlist at once.
            /// </summary>
            public InviteAllowlistSnapshot Allowlist
            {
                get => Runtime.Value.Allowlist;
                internal set => Runtime.Value.Allowlist = value;
            }

            // TR5 private diagnostic correlation. Never expose this material in
            // wire, replicated, persistent, client, or product-visible state.
            internal byte[] FingerprintSecret => Runtime.Value.FingerprintSecret;
            public PublicServerSecurityLimits SecurityLimits => Runtime.Value.SecurityLimits;
            public DateTimeOffset CertificateValidFromUtc => Runtime.Value.CertificateValidFromUtc;
            public DateTimeOffset CertificateValidUntilUtc => Runtime.Value.CertificateValidUntilUtc;
            public PublicServerFixedWindowRateLimiter AdmissionLimiter => Runtime.Value.AdmissionLimiter;
            public PublicServerFixedWindowRateLimiter FailedInviteLimiter => Runtime.Value.FailedInviteLimiter;
            public PublicServerFixedWindowRateLimiter GameplayViolationLimiter => Runtime.Value.GameplayViolationLimiter;
            public PublicServerFixedWindowRateLimiter GameplayActionLimiter => Runtime.Value.GameplayActionLimiter;

        public void Dispose()
        {
            // Unity's null check treats a destroyed object as null, so a second Dispose returns
            // early instead of destroying it again.
            var runtime = Runtime.Value;
            if (runtime == null)
            {
                return;
            }

            // The default runtime has no secret, hence the null check; the bytes are zeroed before
            // the object is destroyed.
            if (runtime.FingerprintSecret != null)
            {
                Array.Clear(runtime.FingerprintSecret, 0, runtime.FingerprintSecret.Length);
            }

            Object.Destroy(runtime);
            Runtime = default;
        }

        private static RuntimeState CreateRuntime()
        {
            var runtime = ScriptableObject.CreateInstance<RuntimeState>();
            // HideAndDontSave keeps the object out of the hierarchy, scene saves and unused-asset
            // unloading, so it lives until Dispose destroys it.
            runtime.hideFlags = HideFlags.HideAndDontSave;
            return runtime;
        }

        /// <summary>
        /// Managed holder for every value the policy exposes; all setters are private except
        /// Allowlist, which allows the snapshot to be swapped.
        /// </summary>
        internal sealed class RuntimeState : ScriptableObject
        {
            public string AllowlistPath { get; private set; }
            public PublicServerAccessMode AccessMode { get; private set; }
            public string ServerName { get; private set; }
            public string ReloadMarkerPath { get; private set; }
            public InviteAllowlistSnapshot Allowlist { get; set; }
            public byte[] FingerprintSecret { get; private set; }
            public PublicServerSecurityLimits SecurityLimits { get; private set; }
            public DateTimeOffset CertificateValidFromUtc { get; private set; }
            public DateTimeOffset CertificateValidUntilUtc { get; private set; }
            public PublicServerFixedWindowRateLimiter AdmissionLimiter { get; private set; }
            public PublicServerFixedWindowRateLimiter FailedInviteLimiter { get; private set; }
            public PublicServerFixedWindowRateLimiter GameplayViolationLimiter { get; private set; }
            public PublicServerFixedWindowRateLimiter GameplayActionLimiter { get; private set; }

            public void Initialize()
            {
                AccessMode = PublicServerAccessMode.InviteOnly;
                ServerName = string.Empty;
                AllowlistPath = string.Empty;
                ReloadMarkerPath = string.Empty;
                Allowlist = new InviteAllowlistSnapshot(0, Array.Empty<string>());
            }

            public void Initialize(PublicServerServerRuntimeConfiguration configuration)
            {
                AccessMode = configuration.AccessMode;
                ServerName = configuration.ServerName;
                Allowlist = configuration.Allowlist;
                AllowlistPath = configuration.AllowlistPath;
                ReloadMarkerPath = configuration.ReloadMarkerPath;
                // The secret is cloned so that Dispose zeroes the runtime's own array, not the
                // configuration's.
                FingerprintSecret = (byte[])configuration.FingerprintSecret.Clone();
                SecurityLimits = configuration.SecurityLimits;
                CertificateValidFromUtc = configuration.CertificateValidFromUtc;
                CertificateValidUntilUtc = configuration.CertificateValidUntilUtc;
                // Each limiter is a separate instance with its own counts. The source limiter is
                // sized by MaximumTrackedSources; the three per-invite limiters are sized by
                // MaximumTrackedInvites.
                AdmissionLimiter = new PublicServerFixedWindowRateLimiter(SecurityLimits.MaximumTrackedSources);
                FailedInviteLimiter = new PublicServerFixedWindowRateLimiter(SecurityLimits.MaximumTrackedInvites);
                GameplayViolationLimiter = new PublicServerFixedWindowRateLimiter(SecurityLimits.MaximumTrackedInvites);
                GameplayActionLimiter = new PublicServerFixedWindowRateLimiter(SecurityLimits.MaximumTrackedInvites); }
        }
    }

    /// <summary>
    /// Immutable outcome of one limiter call. A default value has ObservedCount and Limit of zero,
    /// which the gate records when no limiter applied.
    /// </summary>
    public readonly struct PublicServerRateLimitDecision
    {
        public PublicServerRateLimitDecision(
            PublicServerRateLimitReason reason,
            int observedCount,
            int limit,
            double deniedUntilSeconds)
        {
            Reason = reason;
            ObservedCount = observedCount;
            Limit = limit;
            DeniedUntilSeconds = deniedUntilSeconds;
        }

        public PublicServerRateLimitReason Reason { get; }
        public int ObservedCount { get; }
        public int Limit { get; }
        public double DeniedUntilSeconds { get; }
        /// <summary>
        /// Only Reason decides whether the request may proceed; the count, limit and denial time
        /// are carried alongside it.
        /// </summary>
        public bool IsAllowed => Reason == PublicServerRateLimitReason.Allowed;
    }
}
