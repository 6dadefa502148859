/*
 * Turns the arena load test JSON into an ArenaLoadTestConfig and writes one back as single-line
 * JSON. TryParse loads the text into a JObject, refusing duplicate keys and trailing content, then
 * walks the root and each nested object in a fixed order: HasExactFields checks the key set,
 * TryBoolean and TryNumber read typed values, and the first failure returns false with a message
 * naming the field. The field-name arrays are the contract for both directions and must stay in
 * step with the keys Serialize writes and with the index positions used to fill GateSettings and
 * BandwidthWarningSettings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVTATOR
{
    /// <summary>
    /// Strict reader and writer of the arena load test config. Every field must be present once,
    /// unknown fields are refused, and Serialize writes the same contract back, so the logged
    /// config can be read again.
    /// </summary>
    public static class ArenaLoadTestConfigJson
    {
        /// <summary>
        /// Exact key set of the root object; one extra or absent key makes TryParse fail.
        /// </summary>
        private static readonly string[] RootFields =
        {
            "enabled", "seed_mode", "warmup_seconds", "load_seconds", "recovery_seconds",
            "sample_interval_seconds", "actions", "gates", "bandwidth_warnings", "clients"
        };

        private static readonly string[] ActionFields =
        {
            "movement_enabled", "fire_enabled", "pickup_enabled", "direction_change_interval_seconds",
            "aim_change_interval_seconds", "fire_pulse_interval_seconds"
        };

        /// <summary>
        /// TryParse maps these to GateSettings by position, so inserting or reordering a name
        /// shifts every property after it; index 5 is the boolean and its slot in the number array
        /// stays 0.
        /// </summary>
        private static readonly string[] GateFields =
        {
            "minimum_tick_rate", "maximum_p99_tick_duration_ms", "maximum_continuous_catchup_seconds",
            "maximum_cpu_average_percent", "maximum_cpu_p95_percent", "allow_cpu_throttling",
            "maximum_process_memory_gb", "maximum_container_memory_gb", "maximum_memory_growth_percent"
        };

        /// <summary>
        /// Also mapped by position: outbound average, outbound p95, inbound average, inbound p95.
        /// </summary>
        private static readonly string[] BandwidthFields =
        {
            "maximum_outbound_average_mbps", "maximum_outbound_p95_mbps",
            "maximum_inbound_average_mbps", "maximum_inbound_p95_mbps"
        };

        private static readonly string[] ClientFields = { "seed" };

        public static bool TryParse(string json, out ArenaLoadTestConfig config, out string error)
        {
            // config stays null on every failure path and is set only after all checks pass.
            config = null;
            if (string.IsNullOrWhiteSpace(json))
            {
                error = "arena load config is empty";
                return false;
            }

            JObject root;
            try
            {
                // MaxDepth 16 caps nesting, and DateParseHandling.None keeps date-like strings as
                // plain strings.
                using (var text = new StringReader(json))
                using (var reader = new JsonTextReader(text) { DateParseHandling = DateParseHandling.None, MaxDepth = 16 })
                {
                    // A repeated key throws instead of the later value winning, and the catch
                    // below reports it as malformed.
                    root = JObject.Load(reader, new JsonLoadSettings
                    {
                        DuplicatePropertyNameHandling = DuplicatePropertyNameHandling.Error
                    });
                    // After the root object has been loaded, any further token, as in two objects
                    // back to back, is refused.
                    if (reader.Read()) { throw new JsonReaderException("Trailing JSON content is not allowed."); }
                }
            }
            catch (JsonException exception)
            {
                // JsonReaderException derives from JsonException, so both syntax errors and the
                // trailing-content throw land here.
                error = "arena load config is malformed: " + exception.Message;
                return false;
            }

            var value = new ArenaLoadTestConfig();
            // Root keys are checked before any value, so an unknown or missing root key is
            // reported ahead of a type error.
            if (!HasExactFields(root, RootFields, "config", out error)) return false;
            if (!TryBoolean(root, "enabled", out bool enabled, out error)) return false;
            value.Enabled = enabled;
            // A non-string seed_mode such as a number or null becomes null here and fails the
            // comparison, as does any casing other than the exact lowercase words.
            string seedMode = root["seed_mode"]?.Type == JTokenType.String ? (string)root["seed_mode"] : null;
            if (!string.Equals(seedMode, "fixed", StringComparison.Ordinal) &&
                !string.Equals(seedMode, "random", StringComparison.Ordinal))
            {
                error = "arena load config field 'seed_mode' must be \"fixed\" or \"random\"";
                return false;
            }
            value.SeedMode = seedMode;
            // Warmup and recovery may be skipped; the load phase and the sample interval may not,
            // since the server divides the plan by the interval.
            if (!TryNumber(root, "warmup_seconds", false, out double warmup, out error)) return false;
            if (!TryNumber(root, "load_seconds", true, out double load, out error)) return false;
            if (!TryNumber(root, "recovery_seconds", false, out double recovery, out error)) return false;
            if (!TryNumber(root, "sample_interval_seconds", true, out double interval, out error)) return false;
            value.WarmupSeconds = warmup;
            value.LoadSeconds = load;
            value.RecoverySeconds = recovery;
            value.SampleIntervalSeconds = interval;

            // TryObject also checks the nested key set, so each value read below is known to be
            // present.
            if (!TryObject(root, "actions", ActionFields, out JObject actions, out error)) return false;
            if (!TryBoolean(actions, "movement_enabled", out bool movement, out error)) return false;
            if (!TryBoolean(actions, "fire_enabled", out bool fire, out error)) return false;
            if (!TryBoolean(actions, "pickup_enabled", out bool pickup, out error)) return false;
            // All three action intervals must be positive, even when the action they pace is
            // disabled.
            if (!TryNumber(actions, "direction_change_interval_seconds", true, out double direction, out error)) return false;
            if (!TryNumber(actions, "aim_change_interval_seconds", true, out double aim, out error)) return false;
            if (!TryNumber(actions, "fire_pulse_interval_seconds", true, out double firePulse, out error)) return false;
            value.Actions = new ArenaLoadTestConfig.ActionSettings
            {
                MovementEnabled = movement,
                FireEnabled = fire,
                PickupEnabled = pickup,
                DirectionChangeIntervalSeconds = direction,
                AimChangeIntervalSeconds = aim,
                FirePulseIntervalSeconds = firePulse
            };

            if (!TryObject(root, "gates", GateFields, out JObject gates, out error)) return false;
            // Indexed like GateFields; the allow_cpu_throttling slot is skipped, left at 0 and
            // read as a boolean afterwards.
            var gateValues = new double[GateFields.Length];
            for (int index = 0; index < GateFields.Length; index++)
            {
                if (GateFields[index] == "allow_cpu_throttling") continue;
                // Gate limits may be zero; negative values still fail, as do NaN or infinite ones.
                if (!TryNumber(gates, GateFields[index], false, out gateValues[index], out error)) return false;
            }
            if (!TryBoolean(gates, "allow_cpu_throttling", out bool allowThrottling, out error)) return false;
            // Indexes 0 to 8 follow GateFields; if that array changes these must change with it.
            value.Gates = new ArenaLoadTestConfig.GateSettings
            {
                MinimumTickRate = gateValues[0],
                MaximumP99TickDurationMilliseconds = gateValues[1],
                MaximumContinuousCatchupSeconds = gateValues[2],
                MaximumCpuAveragePercent = gateValues[3],
                MaximumCpuP95Percent = gateValues[4],
                AllowCpuThrottling = allowThrottling,
                MaximumProcessMemoryGigabytes = gateValues[6],
                MaximumContainerMemoryGigabytes = gateValues[7],
                MaximumMemoryGrowthPercent = gateValues[8]
            };

            if (!TryObject(root, "bandwidth_warnings", BandwidthFields, out JObject bandwidth, out error)) return false;
            var bandwidthValues = new double[BandwidthFields.Length];
            for (int index = 0; index < BandwidthFields.Length; index++)
            {
                // Bandwidth limits may also be zero but not negative.
                if (!TryNumber(bandwidth, BandwidthFields[index], false, out bandwidthValues[index], out error)) return false;
            }
            value.BandwidthWarnings = new ArenaLoadTestConfig.BandwidthWarningSettings
            {
                MaximumOutboundAverageMegabitsPerSecond = bandwidthValues[0],
                MaximumOutboundP95MegabitsPerSecond = bandwidthValues[1],
                MaximumInboundAverageMegabitsPerSecond = bandwidthValues[2],
                MaximumInboundP95MegabitsPerSecond = bandwidthValues[3]
            };

            // A missing key, a null, a non-array and an empty array are all refused alike, so a
            // parsed config always has at least one client.
            if (!(root["clients"] is JArray clients) || clients.Count == 0)
            {
                error = "arena load config field 'clients' must be a non-empty array";
                return false;
            }
            value.Clients = new ArenaLoadTestConfig.Client[clients.Count];
            for (int index = 0; index < clients.Count; index++)
            {
                // The element path, such as clients[2], is used in every message about this entry.
                string name = "clients[" + index.ToString() + "]";
                if (!(clients[index] is JObject client) || !HasExactFields(client, ClientFields, name, out error))
                {
                    // When the element is not an object HasExactFields never runs and error still
                    // holds null from the last successful check, so this fallback applies;
                    // otherwise the message from HasExactFields is kept.
                    error = error ?? "arena load config field '" + name + "' must be an object";
                    return false;
                }
                // Only JSON integer tokens pass: 5.0 is a Float token and is refused even though
                // its value is whole.
                if (client["seed"]?.Type != JTokenType.Integer)
                {
                    error = "arena load config field '" + name + ".seed' must be an integer";
                    return false;
                }
                long seed;
                // A cast that overflows long is treated as long.MaxValue, so it fails the range
                // check below instead of escaping the method.
                try { seed = (long)client["seed"]; }
                catch (OverflowException) { seed = long.MaxValue; }
                // Seeds must fit int: 2147483648 is refused while -2147483648 is accepted.
                if (seed < int.MinValue || seed > int.MaxValue)
                {
                    error = "arena load config field '" + name + ".seed' is out of range";
                    return false;
                }
                value.Clients[index] = new ArenaLoadTestConfig.Client { Seed = (int)seed };
            }

            config = value;
            error = null;
            return true;
        }

        /// <summary>
        /// Writes every key TryParse requires, substituting default objects for null sub-objects
        /// and an empty array for null Clients, so a partly built config still serializes; it reads
        /// back through TryParse when its values are ones TryParse accepts.
        /// </summary>
        public static string Serialize(ArenaLoadTestConfig config)
        {
            if (config == null) throw new ArgumentNullException(nameof(config));
            var clients = new JArray();
            foreach (ArenaLoadTestConfig.Client client in config.Clients ?? Array.Empty<ArenaLoadTestConfig.Client>())
            {
                clients.Add(new JObject { ["seed"] = client.Seed });
            }

            ArenaLoadTestConfig.ActionSettings actions = config.Actions ?? new ArenaLoadTestConfig.ActionSettings();
            ArenaLoadTestConfig.GateSettings gates = config.Gates ?? new ArenaLoadTestConfig.GateSettings();
            ArenaLoadTestConfig.BandwidthWarningSettings bandwidth =
                config.BandwidthWarnings ?? new ArenaLoadTestConfig.BandwidthWarningSettings();
            // A null SeedMode is written as an empty string.
            var root = new JObject
            {
                ["enabled"] = config.Enabled,
                ["seed_mode"] = config.SeedMode ?? string.Empty,
                ["warmup_seconds"] = config.WarmupSeconds,
                ["load_seconds"] = config.LoadSeconds,
                ["recovery_seconds"] = config.RecoverySeconds,
                ["sample_interval_seconds"] = config.SampleIntervalSeconds,
                ["actions"] = new JObject
                {
                    ["movement_enabled"] = actions.MovementEnabled,
                    ["fire_enabled"] = actions.FireEnabled,
                    ["pickup_enabled"] = actions.PickupEnabled,
                    ["direction_change_interval_seconds"] = actions.DirectionChangeIntervalSeconds,
                    ["aim_change_interval_seconds"] = actions.AimChangeIntervalSeconds,
                    ["fire_pulse_interval_seconds"] = actions.FirePulseIntervalSeconds
                },
                ["gates"] = new JObject
                {
                    ["minimum_tick_rate"] = gates.MinimumTickRate,
                    ["maximum_p99_tick_duration_ms"] = gates.MaximumP99TickDurationMilliseconds,
                    ["maximum_continuous_catchup_seconds"] = gates.MaximumContinuousCatchupSeconds,
                    ["maximum_cpu_average_percent"] = gates.MaximumCpuAveragePercent,
                    ["maximum_cpu_p95_percent"] = gates.MaximumCpuP95Percent,
                    ["allow_cpu_throttling"] = gates.AllowCpuThrottling,
                    ["maximum_process_memory_gb"] = gates.MaximumProcessMemoryGigabytes,
                    ["maximum_container_memory_gb"] = gates.MaximumContainerMemoryGigabytes,
                    ["maximum_memory_growth_percent"] = gates.MaximumMemoryGrowthPercent
                },
                ["bandwidth_warnings"] = new JObject
                {
                    ["maximum_outbound_average_mbps"] = bandwidth.MaximumOutboundAverageMegabitsPerSecond,
                    ["maximum_outbound_p95_mbps"] = bandwidth.MaximumOutboundP95MegabitsPerSecond,
                    ["maximum_inbound_average_mbps"] = bandwidth.MaximumInboundAverageMegabitsPerSecond,
                    ["maximum_inbound_p95_mbps"] = bandwidth.MaximumInboundP95MegabitsPerSecond
                },
                ["clients"] = clients
            };
            // One line, so the config can be embedded in a single log event.
            return root.ToString(Formatting.None);
        }

        /// <summary>
        /// Looks for unknown keys first, then missing ones, so an object with both reports the
        /// unknown key; comparison is ordinal, so 'Enabled' counts as unknown and 'enabled' as
        /// missing.
        /// </summary>
        private static bool HasExactFields(JObject value, string[] fields, string name, out string error)
        {
            var known = new HashSet<string>(fields, StringComparer.Ordinal);
            foreach (JProperty property in value.Properties())
            {
                if (!known.Contains(property.Name))
                {
                    error = "arena load config field '" + name + "." + property.Name + "' is unknown";
                    return false;
                }
            }
            foreach (string field in fields)
            {
                // A key present with JSON null yields a Null token, not a C# null, so it passes
                // here and is refused later by the type checks.
                if (value[field] == null)
                {
                    error = "arena load config field '" + name + "." + field + "' is missing";
                    return false;
                }
            }
            error = null;
            return true;
        }

        private static bool TryObject(JObject parent, string name, string[] fields, out JObject value, out string error)
        {
            // The as-cast turns both a missing key and a non-object value such as an array into
            // the same error.
            value = parent[name] as JObject;
            if (value == null)
            {
                error = "arena load config field '" + name + "' must be an object";
                return false;
            }
            return HasExactFields(value, fields, name, out error);
        }

        private static bool TryBoolean(JObject parent, string name, out bool value, out string error)
        {
            JToken token = parent[name];
            // Value and error both depend on the token type, so a missing key or the string "true"
            // is refused and value stays false.
            value = token?.Type == JTokenType.Boolean && (bool)token;
            error = token?.Type == JTokenType.Boolean ? null : "arena load config field '" + name + "' must be true or false";
            return error == null;
        }

        private static bool TryNumber(JObject parent, string name, bool positive, out double value, out string error)
        {
            JToken token = parent[name];
            value = 0d;
            // A numeric string such as "5" is refused; only Integer and Float tokens count as
            // numbers.
            if (token == null || (token.Type != JTokenType.Integer && token.Type != JTokenType.Float))
            {
                error = "arena load config field '" + name + "' must be a number";
                return false;
            }
            value = (double)token;
            // Durations and limits are never negative; a phase that must run is also never zero.
            if (double.IsNaN(value) || double.IsInfinity(value) || value < 0d || (positive && value <= 0d))
            {
                error = "arena load config field '" + name + "' must be " + (positive ? "positive" : "zero or more");
                return false;
            }
            error = null;
            return true;
        }
    }
}
