/*
 * Keeps the endpoint and player name in PlayerPrefs, trimming them on both save and load.
 * Constructing an instance deletes a leftover access-token key and flushes PlayerPrefs
 * immediately, so the token does not survive a crash.
 */
using UnityEngine;

namespace EVTATOR
{
    /// <summary>Non-secret connection fields without server secrets or the removed map-token fallback.</summary>
    public sealed class PlayerPrefsConnectionPreferences
    {
        private const string EndpointKey = "connection.endpoint";
        private const string PlayerNameKey = "connection.playerName";
        private const string AccessTokenKey = "connection.accessToken";

        public PlayerPrefsConnectionPreferences()
        {
            // Remove the pre-secret token from old builds on the first use of the updated client.
            if (PlayerPrefs.HasKey(AccessTokenKey))
            {
                PlayerPrefs.DeleteKey(AccessTokenKey);
                PlayerPrefs.Save();
            }
        }

        public string LoadEndpoint(string fallback)
        {
            string saved = PlayerPrefs.GetString(
                EndpointKey,
                fallback ?? string.Empty).Trim();
            // A saved value that is empty or only whitespace falls back too, and a null fallback
            // becomes an empty string.
            return string.IsNullOrEmpty(saved) ? fallback ?? string.Empty : saved;
        }

        public string LoadPlayerName()
        {
            return PlayerPrefs.GetString(
                PlayerNameKey,
                string.Empty)
                .Trim();
        }

        public void Save(string endpoint, string playerName)
        {
            // Null inputs are stored as empty strings; the explicit Save writes to storage at once
            // instead of waiting for application exit.
            PlayerPrefs.SetString(EndpointKey, endpoint?.Trim() ?? string.Empty);
            PlayerPrefs.SetString(
                PlayerNameKey,
                playerName?.Trim() ?? string.Empty);
            PlayerPrefs.Save();
        }
    }
}
