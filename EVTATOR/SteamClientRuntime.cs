/*
 * Reads a Steam app ID from a JSON file beside the game's data folder before the first scene
 * loads, checks it, and then hands control to Steam. If Steam asks for a relaunch, the player
 * quits. Otherwise a persistent GameObject hosts the runtime component, which initializes the
 * Steam API, runs its callbacks every frame and shuts it down when destroyed. A missing file skips
 * Steam without a message; an unreadable or invalid file is logged and also skips it.
 */
using System;
using System.IO;
using Steamworks;
using UnityEngine;

namespace EVTATOR
{
    public static class SteamClientConfiguration
    {
        public const int SchemaVersion = 1;
        public const string FileName = "steam-config.json";

        [Serializable]
        sealed class SteamClientConfigurationDocument
        {
            public int schemaVersion;
            public long appId;
        }

        /// <summary>
        /// Returns false with a message for blank text, JSON that JsonUtility rejects, a
        /// schemaVersion other than 1, or an appId outside 1..uint.MaxValue or equal to 480. appId
        /// is read as a long so that out-of-range values are caught before the cast.
        /// </summary>
        public static bool TryParse(string json, out uint appId, out string error)
        {
            appId = 0u;
            error = string.Empty;
            if (string.IsNullOrWhiteSpace(json))
            {
                error = "Steam configuration is empty.";
                return false;
            }

            SteamClientConfigurationDocument document;
            try
            {
                document = JsonUtility.FromJson<SteamClientConfigurationDocument>(json);
            }
            catch (ArgumentException)
            {
                error = "Steam configuration is not valid JSON.";
                return false;
            }

            if (document == null || document.schemaVersion != SchemaVersion)
            {
                error = "Steam configuration schemaVersion is unsupported.";
                return false;
            }

            if (document.appId <= 0L || document.appId > uint.MaxValue || document.appId == 480u)
            {
                error = "Steam configuration appId is invalid.";
                return false;
            }

            appId = (uint)document.appId;
            return true;
        }
    }

    /// <summary>
    /// Desktop Steam boundary. App ID is loaded from a sidecar file.
    /// </summary>
    public sealed class SteamClientRuntime : MonoBehaviour
    {
        bool _initialized;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Bootstrap()
        {
            // The config file sits in the parent of Application.dataPath; a null parent ends the
            // bootstrap.
            var parent = Directory.GetParent(Application.dataPath)?.FullName;
            if (string.IsNullOrEmpty(parent))
                return;

            var path = Path.Combine(parent, SteamClientConfiguration.FileName);
            if (!File.Exists(path))
                return;

            string json;
            try { json = File.ReadAllText(path); }
            catch (Exception exception)
            {
                Debug.LogError("Steam configuration could not be read: " + exception.Message);
                return;
            }

            if (!SteamClientConfiguration.TryParse(json, out var appId, out var parseError))
            {
                Debug.LogError(parseError);
                return;
            }

            var restartAppId = new AppId_t(appId);
            if (SteamAPI.RestartAppIfNecessary(restartAppId))
            {
                Application.Quit();
                return;
            }

            var host = new GameObject(nameof(SteamClientRuntime));
            DontDestroyOnLoad(host);
            host.AddComponent<SteamClientRuntime>().Initialize();
        }

        void Initialize()
        {
            try
            {
                // _initialized stays false if the native library is missing. The check below then
                // logs the failure and destroys the host, so Update and OnDestroy do nothing.
                _initialized = SteamAPI.Init();
            }
            catch (DllNotFoundException exception)
            {
                Debug.LogError("Steam API library is unavailable: " + exception.Message);
            }

            if (!_initialized)
            {
                Debug.LogError("Steam API initialization failed.");
                Destroy(gameObject);
            }
        }

        void Update()
        {
            if (_initialized)
                SteamAPI.RunCallbacks();
        }

        /// <summary>
        /// Shutdown runs only after a successful Init, and clearing the flag keeps it from running
        /// twice.
        /// </summary>
        void OnDestroy()
        {
            if (!_initialized)
                return;

            SteamAPI.Shutdown();
            _initialized = false;
        }
    }
}
