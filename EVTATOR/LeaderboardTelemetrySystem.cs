/*
 * Turns server-side player session state and player ship deaths into leaderboard events and hands
 * them to a LeaderboardOutbox, never waiting on delivery. Telemetry starts only when the URL,
 * token and server id environment variables are all valid; otherwise the outbox stays null and
 * every update returns at once. Each update first counts deaths from the destruction event buffer,
 * then sweeps human sessions to track peaks and ship builds and to close sessions that
 * disappeared. Per-session state lives in SessionRecord objects keyed by session entity, and every
 * event passes through Publish, which wraps the payload in a common envelope tagged with a
 * per-process run id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Publishes immutable leaderboard events. It never queries the website or
    /// blocks the simulation while waiting for the website connection.
    /// </summary>
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(PlayerResourceRewardSystem))]
    [UpdateAfter(typeof(PlayerSessionStatisticsSystem))]
    [UpdateBefore(typeof(PlayerUpgradeDeathResetSystem))]
    public class LeaderboardTelemetrySystem : SystemBase
    {
        /// <summary>
        /// Names of the three environment variables read once in OnCreate; setting none disables
        /// telemetry silently, while setting only some logs a warning.
        /// </summary>
        private const string UrlVariable = "PELBERIO_LEADERBOARD_API_URL";
        private const string TokenVariable = "PELBERIO_LEADERBOARD_API_TOKEN";
        private const string ServerVariable = "PELBERIO_LEADERBOARD_SERVER_ID";

        /// <summary>
        /// Mutable per-session state kept between frames: identity and nickname for the event
        /// envelope, the peak resource value and what was last published, counters for the closing
        /// event, and the currently open build with its start time.
        /// </summary>
        private sealed class SessionRecord
        {
            public uint Id;
            public FixedString64Bytes NameValue;
            public string Nickname;
            public DateTimeOffset StartedAtUtc;
            public int PeakResources;
            /// <summary>
            /// Highest peak already sent in a session_peak event; PublishPeak only sends when
            /// PeakResources exceeds it.
            /// </summary>
            public int PublishedPeak;
            public DateTimeOffset LastPeakAtUtc;
            public int Kills;
            public int Deaths;
            public PlayerSessionResourceTelemetry Resources;
            /// <summary>
            /// Build payload of the open build, or null when none is open; CloseBuild publishes a
            /// copy of it with a duration and reason.
            /// </summary>
            public JObject Build;
            /// <summary>
            /// BuildHash is meaningful only while HasBuildHash is true; an unavailable build stores
            /// hash 0 and false.
            /// </summary>
            public ulong BuildHash;
            public bool HasBuildHash;
            public DateTimeOffset BuildStartedAtUtc;
        }

        /// <summary>
        /// Minimum gap between unforced session_peak events for one session.
        /// </summary>
        private static readonly TimeSpan PeakInterval = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Shared throttle for all warnings: lastWarningAtUtc is set by both the delivery-failure
        /// warning in OnUpdate and the drop warning in Publish, so at most one of them is logged
        /// per 30 seconds.
        /// </summary>
        private static readonly TimeSpan WarningInterval = TimeSpan.FromSeconds(30);
        private readonly Dictionary<Entity, SessionRecord> sessions = new Dictionary<Entity, SessionRecord>();
        /// <summary>
        /// observed, destroyed and ended are scratch collections cleared before each use and kept
        /// as fields so updates reuse them instead of allocating new ones.
        /// </summary>
        private readonly HashSet<Entity> observed = new HashSet<Entity>();
        private readonly HashSet<Entity> destroyed = new HashSet<Entity>();
        private readonly List<Entity> ended = new List<Entity>();
        private EntityQuery sessionsQuery;
        private LeaderboardOutbox outbox;
        private Guid runId;
        /// <summary>
        /// ElapsedTime in seconds at which the next build check is due; it starts at 0, so the
        /// first update checks builds.
        /// </summary>
        private double nextBuildCheck;
        private DateTimeOffset lastWarningAtUtc;
        /// <summary>
        /// FailureCount value last reported, so the delivery warning fires only when the count has
        /// changed.
        /// </summary>
        private int reportedFailureCount;

        protected override void OnCreate()
        {
            // The system updates only while an entity with CombatEventStreamTag exists.
            RequireForUpdate<CombatEventStreamTag>();
            // Matches human player sessions that carry every component TryObserveSession reads;
            // bots and prefabs are excluded.
            sessionsQuery = GetEntityQuery(
                ComponentType.ReadOnly<PlayerSessionId>(),
                ComponentType.ReadOnly<PlayerName>(),
                ComponentType.ReadOnly<ActorResources>(),
                ComponentType.ReadOnly<PlayerSessionMatchStatistics>(),
                ComponentType.ReadOnly<PlayerSessionResourceTelemetry>(),
                ComponentType.Exclude<BotSessionTag>(),
                ComponentType.Exclude<Prefab>());

            string url = Environment.GetEnvironmentVariable(UrlVariable);
            string token = Environment.GetEnvironmentVariable(TokenVariable);
            string server = Environment.GetEnvironmentVariable(ServerVariable);
            bool urlConfigured = !string.IsNullOrEmpty(url);
            bool tokenConfigured = !string.IsNullOrEmpty(token);
            bool serverConfigured = !string.IsNullOrEmpty(server);
            if (!urlConfigured && !tokenConfigured && !serverConfigured)
            {
                // Headless vanilla and editor processes remain available without
                // leaderboard services. Only one complete set starts telemetry.
                return;
            }

            // Example: url and token are set but the server id contains a space, so ValidServerId
            // fails and the warning is logged; a whitespace-only url or token also fails here even
            // though it passed the emptiness test above.
            if (string.IsNullOrWhiteSpace(url) || string.IsNullOrWhiteSpace(token) || !ValidServerId(server))
            {
                // Never log either variable value: one is an endpoint and one a
                // bearer credential. Only a low-cardinality reason code is logged.
                Debug.LogWarning("leaderboard_telemetry_configuration_incomplete");
                return;
            }

            try
            {
                // The validated server id becomes one directory name under persistent data, so
                // each server id gets its own outbox folder.
                string directory = Path.Combine(Application.persistentDataPath, "leaderboard-outbox", server);
                outbox = new LeaderboardOutbox(url, token, directory);
                // runId is drawn once per successful start and passed to Enqueue with every event.
                runId = Guid.NewGuid();
                // server_run_started has no session, so its sessionId, nickname and peakResources
                // are JSON null.
                Publish("server_run_started", DateTimeOffset.UtcNow, null, null, new JObject
                {
                    ["gameVersion"] = Application.version,
                    ["unityVersion"] = Application.unityVersion
                });
            }
            catch (Exception exception)
            {
                // Never log the configured URL or token.
                Debug.LogError("leaderboard_telemetry_start_failed: " + exception.GetType().Name);
                // Any exception from construction or the first publish leaves outbox null, which
                // makes OnUpdate and OnDestroy return early for the rest of the run.
                outbox?.Dispose();
                outbox = null;
            }
        }

        protected override void OnUpdate()
        {
            if (outbox == null)
            {
                return;
            }

            DateTimeOffset now = DateTimeOffset.UtcNow;
            // ProcessDeaths and ObserveSessions share the sessions dictionary through
            // TryObserveSession, so either one may create a session's record first.
            ProcessDeaths(now);
            ObserveSessions(now);

            // Delivery failures are reported only when the outbox failure count changed since the
            // last report and the shared warning throttle has elapsed; only counts are logged.
            if (outbox.FailureCount != reportedFailureCount && now - lastWarningAtUtc >= WarningInterval)
            {
                reportedFailureCount = outbox.FailureCount;
                lastWarningAtUtc = now;
                Debug.LogWarning("leaderboard_telemetry_delivery_failed: pending=" + outbox.PendingCount +
                                 ", failures=" + reportedFailureCount);
            }
        }

        protected override void OnDestroy()
        {
            if (outbox == null)
            {
                return;
            }

            DateTimeOffset now = DateTimeOffset.UtcNow;
            // Every still-open session is closed with reason server_shutdown before the outbox is
            // disposed, so its final peak, build and session events are enqueued first.
            foreach (SessionRecord record in sessions.Values)
            {
                CloseSession(record, now, "server_shutdown");
            }

            sessions.Clear();
            outbox.Dispose();
            outbox = null;
        }

        private void ProcessDeaths(DateTimeOffset now)
        {
            // GetSingletonBuffer requires exactly one entity holding a DestructionEvent buffer.
            DynamicBuffer<DestructionEvent> events =
                SystemAPI.GetSingletonBuffer<DestructionEvent>(false);
            destroyed.Clear();
            for (int i = 0; i < events.Length; i++)
            {
                DestructionEvent destruction = events[i];
                Entity entity = destruction.DestroyedEntity;
                // An entity is skipped if it was already handled this frame (destroyed.Add fails
                // on a duplicate), no longer exists, is a carrier drone, or lacks the snapshot or
                // owner the death event needs.
                if (destruction.TargetKind != DestructionTargetKind.Player || !destroyed.Add(entity) ||
                    !EntityManager.Exists(entity) || EntityManager.HasComponent<CarrierDroneTag>(entity) ||
                    !EntityManager.HasComponent<FatalHitTelemetrySnapshot>(entity) ||
                    !EntityManager.HasComponent<ActorOwner>(entity))
                {
                    continue;
                }

                FatalHitTelemetrySnapshot fatal =
                    EntityManager.GetComponentData<FatalHitTelemetrySnapshot>(entity);
                // Only fatal hits that the snapshot actually captured, and whose victim is human,
                // produce events.
                if (fatal.Captured == 0 || fatal.VictimIsBot != 0)
                {
                    continue;
                }

                // The ship's ActorOwner is its session entity; TryObserveSession validates it
                // because it does not come from sessionsQuery.
                Entity session = EntityManager.GetComponentData<ActorOwner>(entity).Value;
                if (!TryObserveSession(session, now, out SessionRecord record))
                {
                    continue;
                }

                // Order matters here: the peak is forced out first, then the open build is closed
                // with reason death, then ship_destroyed is published, so build_usage is enqueued
                // before the death event.
                record.Deaths++;
                PublishPeak(record, now, true);
                CloseBuild(record, now, "death");
                Publish("ship_destroyed", now, record, null, CreateDeathPayload(entity, in destruction, in fatal));
            }
        }

        private void ObserveSessions(DateTimeOffset now)
        {
            observed.Clear();
            // Build hashes are recomputed at most once per second of simulation time, while peaks
            // are checked on every update.
            bool refreshBuild = SystemAPI.Time.ElapsedTime >= nextBuildCheck;
            if (refreshBuild)
            {
                nextBuildCheck = SystemAPI.Time.ElapsedTime + 1.0;
            }

            NativeArray<Entity> entities = sessionsQuery.ToEntityArray(Allocator.Temp);
            try
            {
                for (int i = 0; i < entities.Length; i++)
                {
                    Entity session = entities[i];
                    if (!TryObserveSession(session, now, out SessionRecord record))
                    {
                        continue;
                    }

                    observed.Add(session);
                    PublishPeak(record, now, false);
                    if (refreshBuild)
                    {
                        ObserveBuild(session, record, now);
                    }
                }

                // Sessions that are tracked but were not matched this update are gathered into
                // ended first, because removing from sessions while enumerating it would throw.
                ended.Clear();
                foreach (KeyValuePair<Entity, SessionRecord> pair in sessions)
                {
                    if (!observed.Contains(pair.Key))
                    {
                        ended.Add(pair.Key);
                    }
                }

                for (int i = 0; i < ended.Count; i++)
                {
                    Entity session = ended[i];
                    // session_expired covers any tracked session entity that left the query, for
                    // example by being destroyed or losing a required component.
                    CloseSession(sessions[session], now, "session_expired");
                    sessions.Remove(session);
                }
            }
            finally
            {
                // The Temp array is disposed in finally so that an exception while publishing does
                // not leak it.
                entities.Dispose();
            }
        }

        private bool TryObserveSession(Entity session, DateTimeOffset now, out SessionRecord record)
        {
            record = null;
            // Components are checked one by one because the death path passes an owner entity that
            // did not come from sessionsQuery.
            if (!EntityManager.Exists(session) || EntityManager.HasComponent<BotSessionTag>(session) ||
                !EntityManager.HasComponent<PlayerSessionId>(session) ||
                !EntityManager.HasComponent<PlayerName>(session) ||
                !EntityManager.HasComponent<ActorResources>(session) ||
                !EntityManager.HasComponent<PlayerSessionMatchStatistics>(session) ||
                !EntityManager.HasComponent<PlayerSessionResourceTelemetry>(session))
            {
                return false;
            }

            uint id = EntityManager.GetComponentData<PlayerSessionId>(session).Value;
            // An id of 0 is treated as unassigned and yields no record.
            if (id == 0)
            {
                return false;
            }

            if (!sessions.TryGetValue(session, out record))
            {
                // StartedAtUtc is the first time this system saw the session, not the time the
                // session was created.
                record = new SessionRecord { Id = id, StartedAtUtc = now, PublishedPeak = 0 };
                sessions.Add(session, record);
            }

            FixedString64Bytes name = EntityManager.GetComponentData<PlayerName>(session).Value;
            // The nickname string is rebuilt only when the fixed-size name changes, which avoids a
            // string allocation per session per update.
            if (record.Nickname == null || !record.NameValue.Equals(name))
            {
                record.NameValue = name;
                record.Nickname = name.ToString();
            }

            PlayerSessionMatchStatistics match =
                EntityManager.GetComponentData<PlayerSessionMatchStatistics>(session);
            ActorResources resources = EntityManager.GetComponentData<ActorResources>(session);
            // PeakResources never decreases: it is the max of its previous value, the match
            // statistic and current resources clamped at 0; for example, previous 400, match peak
            // 350 and current -5 give 400.
            record.PeakResources = Math.Max(record.PeakResources,
                Math.Max(match.PeakResources, Math.Max(0, resources.Value)));
            // Kills is copied from match statistics each time, while Deaths is counted by this
            // system from destruction events.
            record.Kills = match.DestroyedEnemyShips;
            record.Resources = EntityManager.GetComponentData<PlayerSessionResourceTelemetry>(session);
            return true;
        }

        private void PublishPeak(SessionRecord record, DateTimeOffset now, bool force)
        {
            // Example: PeakResources is 500, PublishedPeak is 300 and the last publish was 4 s
            // ago, so an unforced call returns; after 10 s, or when forced, it publishes 500 and
            // records it. A peak that has not risen is never republished, even when forced.
            if (record.PeakResources <= record.PublishedPeak ||
                (!force && now - record.LastPeakAtUtc < PeakInterval))
            {
                return;
            }

            Publish("session_peak", now, record, record.PeakResources, new JObject());
            record.PublishedPeak = record.PeakResources;
            record.LastPeakAtUtc = now;
        }

        private void ObserveBuild(Entity session, SessionRecord record, DateTimeOffset now)
        {
            bool available = TryComputeBuildHash(session, out ulong hash);
            // Returns when availability and, if available, the hash are unchanged; any other
            // combination closes the old build and opens a new one.
            if (available == record.HasBuildHash && (!available || hash == record.BuildHash))
            {
                return;
            }

            CloseBuild(record, now, "changed");
            // While the ship is unavailable no build is open, so the next available hash differs
            // in HasBuildHash and opens a build.
            record.Build = available ? CreateBuildPayload(session) : null;
            record.BuildHash = hash;
            record.HasBuildHash = available;
            record.BuildStartedAtUtc = now;
        }

        private bool TryComputeBuildHash(Entity session, out ulong hash)
        {
            hash = 0;
            if (!EntityManager.HasComponent<PlayerSessionShip>(session))
            {
                return false;
            }

            Entity ship = EntityManager.GetComponentData<PlayerSessionShip>(session).Value;
            if (ship == Entity.Null || !EntityManager.Exists(ship) ||
                !EntityManager.HasComponent<GameplayDefinitionId>(ship))
            {
                return false;
            }

            // The hash folds in the ship entity itself, so a new ship entity with identical stats
            // still counts as a changed build.
            hash = 14695981039346656037UL;
            hash = Mix(hash, ship.GetHashCode());
            hash = Mix(hash, EntityManager.GetComponentData<GameplayDefinitionId>(ship).Value.GetHashCode());
            if (EntityManager.HasComponent<PlayerLevelState>(session))
            {
                hash = Mix(hash, EntityManager.GetComponentData<PlayerLevelState>(session).Level);
            }

            if (EntityManager.HasComponent<Health>(ship))
            {
                hash = Mix(hash, EntityManager.GetComponentData<Health>(ship).Maximum.GetHashCode());
            }

            if (EntityManager.HasComponent<ShipMovementConfig>(ship))
            {
                ShipMovementConfig movement = EntityManager.GetComponentData<ShipMovementConfig>(ship);
                hash = Mix(hash, movement.Acceleration.GetHashCode());
                hash = Mix(hash, movement.MaxSpeed.GetHashCode());
            }

            if (EntityManager.HasBuffer<PlayerUpgradeRank>(session))
            {
                DynamicBuffer<PlayerUpgradeRank> ranks =
                    EntityManager.GetBuffer<PlayerUpgradeRank>(session, false);
                // Mixing the count first makes the buffer length part of the hash, alongside each
                // id and rank in buffer order.
                hash = Mix(hash, ranks.Length);
                for (int i = 0; i < ranks.Length; i++)
                {
                    hash = Mix(hash, ranks[i].Id.GetHashCode());
                    hash = Mix(hash, ranks[i].Rank);
                }
            }

            return true;
        }

        private static ulong Mix(ulong hash, int value)
        {
            unchecked
            {
                // Xors the value's 32-bit pattern into the low bits, then multiplies with 64-bit
                // wraparound, the FNV-1a step; unchecked keeps the overflow from throwing in
                // checked builds.
                return (hash ^ (uint)value) * 1099511628211UL;
            }
        }

        private JObject CreateBuildPayload(Entity session)
        {
            // Repeats the availability checks of TryComputeBuildHash and returns null wherever
            // that method returns false.
            if (!EntityManager.HasComponent<PlayerSessionShip>(session))
            {
                return null;
            }

            Entity ship = EntityManager.GetComponentData<PlayerSessionShip>(session).Value;
            if (ship == Entity.Null || !EntityManager.Exists(ship) ||
                !EntityManager.HasComponent<GameplayDefinitionId>(ship))
            {
                return null;
            }

            // level defaults to 0 without PlayerLevelState; maximumHealth, acceleration and
            // maximumSpeed are added only when their components exist.
            JObject payload = new JObject
            {
                ["hullId"] = EntityManager.GetComponentData<GameplayDefinitionId>(ship).Value.ToString(),
                ["level"] = EntityManager.HasComponent<PlayerLevelState>(session)
                    ? EntityManager.GetComponentData<PlayerLevelState>(session).Level
                    : 0,
                ["upgrades"] = CreateRanks(session)
            };
            if (EntityManager.HasComponent<Health>(ship))
            {
                payload["maximumHealth"] = Finite(EntityManager.GetComponentData<Health>(ship).Maximum);
            }

            if (EntityManager.HasComponent<ShipMovementConfig>(ship))
            {
                ShipMovementConfig movement = EntityManager.GetComponentData<ShipMovementConfig>(ship);
                payload["acceleration"] = Finite(movement.Acceleration);
                payload["maximumSpeed"] = Finite(movement.MaxSpeed);
            }

            return payload;
        }

        private JArray CreateRanks(Entity session)
        {
            JArray ranks = new JArray();
            // A session without the buffer gets an empty array rather than null.
            if (!EntityManager.HasBuffer<PlayerUpgradeRank>(session))
            {
                return ranks;
            }

            DynamicBuffer<PlayerUpgradeRank> source =
                EntityManager.GetBuffer<PlayerUpgradeRank>(session, false);
            for (int i = 0; i < source.Length; i++)
            {
                ranks.Add(new JObject
                {
                    ["id"] = source[i].Id.ToString(),
                    ["rank"] = source[i].Rank
                });
            }
            return ranks;
        }

        private JObject CreateDeathPayload(Entity ship, in DestructionEvent death,
            in FatalHitTelemetrySnapshot snapshot)
        {
            JArray victimUpgrades = new JArray();
            JArray killerUpgrades = new JArray();
            // The ship's FatalHitUpgradeRank entries are split by IsKiller: 0 goes to the victim
            // list and any other value to the killer list.
            if (EntityManager.HasBuffer<FatalHitUpgradeRank>(ship))
            {
                DynamicBuffer<FatalHitUpgradeRank> ranks =
                    EntityManager.GetBuffer<FatalHitUpgradeRank>(ship, false);
                for (int i = 0; i < ranks.Length; i++)
                {
                    FatalHitUpgradeRank rank = ranks[i];
                    (rank.IsKiller == 0 ? victimUpgrades : killerUpgrades).Add(new JObject
                    {
                        ["id"] = rank.Id.ToString(),
                        ["rank"] = rank.Rank
                    });
                }
            }

            // Victim and killer details come from the fatal-hit snapshot and its rank buffer, not
            // from live session components.
            return new JObject
            {
                ["reason"] = death.Reason.ToString(),
                ["positionX"] = Finite(death.Position.x),
                ["positionY"] = Finite(death.Position.y),
                ["weaponId"] = snapshot.WeaponId.ToString(),
                ["fatalDamage"] = Finite(snapshot.FatalDamage),
                ["resourcesLost"] = death.LostResources,
                ["resourcesTransferred"] = death.TransferredResources,
                ["victim"] = new JObject
                {
                    ["sessionId"] = snapshot.VictimSessionId,
                    ["nickname"] = snapshot.VictimName.ToString(),
                    ["hullId"] = snapshot.VictimHullId.ToString(),
                    ["level"] = snapshot.VictimLevel,
                    ["resourcesAtHit"] = snapshot.VictimResourcesAtHit,
                    ["maximumHealth"] = Finite(snapshot.VictimMaximumHealth),
                    ["acceleration"] = Finite(snapshot.VictimAcceleration),
                    ["maximumSpeed"] = Finite(snapshot.VictimMaximumSpeed),
                    ["upgrades"] = victimUpgrades
                },
                ["killer"] = new JObject
                {
                    ["sessionId"] = snapshot.KillerSessionId,
                    ["nickname"] = snapshot.KillerName.ToString(),
                    ["isBot"] = snapshot.KillerIsBot != 0,
                    ["hullId"] = snapshot.KillerHullId.ToString(),
                    ["level"] = snapshot.KillerLevel,
                    ["maximumHealth"] = Finite(snapshot.KillerMaximumHealth),
                    ["acceleration"] = Finite(snapshot.KillerAcceleration),
                    ["maximumSpeed"] = Finite(snapshot.KillerMaximumSpeed),
                    ["upgrades"] = killerUpgrades
                }
            };
        }

        private void CloseBuild(SessionRecord record, DateTimeOffset now, string reason)
        {
            if (record.Build == null)
            {
                return;
            }

            // A deep copy is published, so adding durationSeconds and endReason does not modify
            // the stored build object.
            JObject payload = (JObject)record.Build.DeepClone();
            // Math.Max clamps the duration at 0 if the wall clock steps backwards.
            payload["durationSeconds"] = Math.Max(0, (now - record.BuildStartedAtUtc).TotalSeconds);
            payload["endReason"] = reason;
            Publish("build_usage", now, record, null, payload);
            record.Build = null;
            // Clearing HasBuildHash makes the next ObserveBuild treat any available ship as a new
            // build.
            record.HasBuildHash = false;
        }

        private void CloseSession(SessionRecord record, DateTimeOffset now, string reason)
        {
            // The final peak is forced and the build is closed with the same reason before
            // session_closed, whose peakResources is that final peak.
            PublishPeak(record, now, true);
            CloseBuild(record, now, reason);
            Publish("session_closed", now, record, record.PeakResources, new JObject
            {
                ["durationSeconds"] = Math.Max(0, (now - record.StartedAtUtc).TotalSeconds),
                ["endReason"] = reason,
                ["kills"] = record.Kills,
                ["deaths"] = record.Deaths,
                ["resourcesFromPickups"] = record.Resources.CollectedFromPickups,
                ["resourcesFromKills"] = record.Resources.ReceivedFromKills,
                ["resourcesLostOnDeaths"] = record.Resources.LostOnDeaths
            });
        }

        private void Publish(string type, DateTimeOffset now, SessionRecord record, int? peakResources,
            JObject payload)
        {
            // A fresh event id is drawn per call and passed to Enqueue along with the run id.
            Guid eventId = Guid.NewGuid();
            JObject document = new JObject
            {
                ["eventId"] = eventId.ToString("D"),
                ["type"] = type,
                ["occurredAtUtc"] = now.ToString("O"),
                ["sessionId"] = record == null ? JValue.CreateNull() : new JValue((long)record.Id),
                ["nickname"] = record == null ? JValue.CreateNull() : new JValue(record.Nickname),
                ["peakResources"] = peakResources.HasValue
                    ? new JValue((long)peakResources.Value)
                    : JValue.CreateNull(),
                ["payload"] = payload
            };
            // Only the payload's compact JSON is measured against 8192 characters, not the whole
            // envelope; an oversized payload is dropped without calling Enqueue, and a false
            // Enqueue result is handled the same way.
            if (payload.ToString(Newtonsoft.Json.Formatting.None).Length > 8_192 ||
                !outbox.Enqueue(eventId, runId, document))
            {
                // Dropped events are not retried here; only a throttled warning with the outbox
                // counts is logged.
                if (now - lastWarningAtUtc >= WarningInterval)
                {
                    lastWarningAtUtc = now;
                    Debug.LogWarning("leaderboard_telemetry_queue_full_or_event_too_large: pending=" +
                                     outbox.PendingCount + ", dropped=" + outbox.DroppedCount);
                }
            }
        }

        private static bool ValidServerId(string value)
        {
            // Accepts 1 to 64 ASCII letters, digits, hyphens or underscores; anything else, such
            // as a dot or slash, fails, which keeps the id a single directory name in
            // Path.Combine.
            if (string.IsNullOrEmpty(value) || value.Length > 64)
            {
                return false;
            }

            for (int i = 0; i < value.Length; i++)
            {
                char ch = value[i];
                bool valid = (ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z') ||
                             (ch >= '0' && ch <= '9') || ch == '-' || ch == '_';
                if (!valid)
                {
                    return false;
                }
            }
            return true;
        }

        private static float Finite(float value)
        {
            // NaN and infinities become 0, so every float written to an event is a finite number.
            return float.IsNaN(value) || float.IsInfinity(value) ? 0 : value;
        }
    }
}
