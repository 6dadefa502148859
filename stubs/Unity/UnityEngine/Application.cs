// Part of the Unity stand-in: Application, PlayerPrefs, JsonUtility, Random, Screen and other engine statics (see README, stubs/).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Application
    {
        public static string dataPath => StandIn.HostApplication.DataPath;
        public static string persistentDataPath => StandIn.HostApplication.PersistentDataPath;
        public static string version => StandIn.HostApplication.Version;
        public static string productName => StandIn.HostApplication.ProductName;
        public static string unityVersion => StandIn.HostApplication.UnityVersion;

        /// <summary>The host is a player, never the editor.</summary>
        public static bool isEditor => false;

        /// <summary>True in a player: the game's code only runs while it plays.</summary>
        public static bool isPlaying => true;

        public static bool runInBackground { get; set; }

        /// <summary>Kept for the host, which paces its frames by it (-1: no limit of its own).</summary>
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>Asks the host to stop after the current frame.</summary>
        public static void Quit() => StandIn.HostApplication.QuitRequested = true;
    }

    /// <summary>Preferences kept in PlayerPrefs.json under the persistent data path, written by Save.</summary>
    public static class PlayerPrefs
    {
        private sealed class Store
        {
            public Dictionary<string, int> Ints = new Dictionary<string, int>();
            public Dictionary<string, float> Floats = new Dictionary<string, float>();
            public Dictionary<string, string> Strings = new Dictionary<string, string>();
        }

        private static Store store;
        private static string storePath;

        private static Store Current
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (store == null || storePath != path)
                {
                    storePath = path;
                    store = File.Exists(path) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(path)) ?? new Store() : new Store();
                }

                return store;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Current.Ints.TryGetValue(key, out int value) ? value : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0f) => Current.Floats.TryGetValue(key, out float value) ? value : defaultValue;

        public static string GetString(string key, string defaultValue = "") => Current.Strings.TryGetValue(key, out string value) ? value : defaultValue;

        public static void SetInt(string key, int value)
        {
            DeleteKey(key);
            Current.Ints[key] = value;
        }

        public static void SetFloat(string key, float value)
        {
            DeleteKey(key);
            Current.Floats[key] = value;
        }

        public static void SetString(string key, string value)
        {
            DeleteKey(key);
            Current.Strings[key] = value ?? string.Empty;
        }

        public static bool HasKey(string key) => Current.Ints.ContainsKey(key) || Current.Floats.ContainsKey(key) || Current.Strings.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            Current.Ints.Remove(key);
            Current.Floats.Remove(key);
            Current.Strings.Remove(key);
        }

        public static void Save()
        {
            Store current = Current;
            Directory.CreateDirectory(Path.GetDirectoryName(storePath));
            string temporary = storePath + ".tmp";
            File.WriteAllText(temporary, JsonConvert.SerializeObject(current, Formatting.Indented));
            File.Move(temporary, storePath, true);
        }
    }

    /// <summary>JSON of the fields Unity serializes (public and [SerializeField] ones), through Newtonsoft.Json.</summary>
    public static class JsonUtility
    {
        private sealed class UnityFieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                for (Type type = objectType; type != null && type != typeof(object); type = type.BaseType)
                {
                    var declared = new List<MemberInfo>();
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!field.IsDefined(typeof(NonSerializedAttribute), false) && !field.IsInitOnly && !typeof(Delegate).IsAssignableFrom(field.FieldType)
                            && (field.IsPublic || field.IsDefined(typeof(SerializeField), false)))
                        {
                            declared.Add(field);
                        }
                    }

                    // Base class fields come first, as Unity writes them.
                    members.InsertRange(0, declared);
                }

                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                return property;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                if (!objectType.IsValueType && objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                {
                    // Unity fills such objects without running a constructor.
                    contract.OverrideCreator = _ => System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(objectType);
                }
                else
                {
                    contract.DefaultCreatorNonPublic = true;
                }

                return contract;
            }
        }

        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldsResolver(),
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        public static string ToJson(object obj) => obj == null ? string.Empty : JsonConvert.SerializeObject(obj, Settings);

        /// <summary>Malformed JSON throws ArgumentException, as in Unity.</summary>
        public static T FromJson<T>(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json, Settings);
            }
            catch (JsonException exception)
            {
                throw new ArgumentException("JSON parse error: " + exception.Message, nameof(json), exception);
            }
        }
    }

    /// <summary>The engine's shared random numbers (not seeded per run).</summary>
    public static class Random
    {
        private static readonly System.Random Generator = new System.Random();

        /// <summary>A value in [0, 1], both ends included.</summary>
        public static float value => (float)(Generator.Next(0, 16777217) / 16777216.0);

        /// <summary>An int in [minInclusive, maxExclusive).</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            return minInclusive < maxExclusive ? Generator.Next(minInclusive, maxExclusive) : minInclusive;
        }

        /// <summary>A float in [minInclusive, maxInclusive].</summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        Windowed = 3
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    /// <summary>The window that a player would have; the size the game asks for is kept (nothing is shown).</summary>
    public static class Screen
    {
        public static int width { get; private set; } = StandIn.HostApplication.DisplayWidth;
        public static int height { get; private set; } = StandIn.HostApplication.DisplayHeight;
        public static FullScreenMode fullScreenMode { get; private set; } = FullScreenMode.FullScreenWindow;

        public static Resolution currentResolution => new Resolution { width = StandIn.HostApplication.DisplayWidth, height = StandIn.HostApplication.DisplayHeight };

        public static Resolution[] resolutions => new[] { currentResolution };

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public enum CursorMode
    {
        Auto = 0
    }

    /// <summary>The cursor image the game sets; kept, not shown.</summary>
    public static class Cursor
    {
        internal static Texture2D Texture;
        internal static Vector2 Hotspot;

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            Texture = texture;
            Hotspot = hotspot;
        }
    }

    /// <summary>The system clipboard is the process's own here.</summary>
    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = string.Empty;
    }
}

namespace UnityEngine.StandIn
{
    /// <summary>
    /// Stand-in only (no such type in Unity): what the host (stubs/UnityPlayer) sets before the game runs and reads
    /// while it runs. <see cref="SetRoot"/> puts Application.dataPath, persistentDataPath (PlayerPrefs live there)
    /// under one folder; <see cref="QuitRequested"/> turns true when the game calls Application.Quit.
    /// </summary>
    public static class HostApplication
    {
        private static string root = Path.Combine(Environment.CurrentDirectory, "UnityPlayer");

        internal static string DataPath => Path.Combine(root, "Data");
        internal static string PersistentDataPath => Path.Combine(root, "PersistentData");

        /// <summary>The folder that holds Data/ (Application.dataPath) and PersistentData/ (Application.persistentDataPath).</summary>
        public static void SetRoot(string folder)
        {
            root = Path.GetFullPath(folder);
            Directory.CreateDirectory(PersistentDataPath);
        }

        public static string Version { get; set; } = "0.0.0";
        public static string ProductName { get; set; } = "EVTATOR";

        /// <summary>What Application.unityVersion reports: this is not Unity but its stand-in.</summary>
        public static string UnityVersion { get; set; } = "stand-in";

        /// <summary>The display size Screen reports before the game sets a resolution.</summary>
        public static int DisplayWidth { get; set; } = 1920;
        public static int DisplayHeight { get; set; } = 1080;

        /// <summary>Set by Application.Quit; the host stops its loop when it sees it.</summary>
        public static bool QuitRequested { get; set; }
    }
}
