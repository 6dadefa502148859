/*
 * Starts a client player host in a throwaway folder and checks the connection screen it builds:
 * the status text, the status class and the Connect button state for a missing configuration, a
 * matching one and a version mismatch, plus locale choice. The static constructor registers an
 * English string table whose formats reduce the status line to its arguments, so label text can be
 * compared exactly. Status keys without an entry in that table are expected to appear as the
 * bracketed key. The nested Client writes the optional Steam and client configuration files,
 * registers English and Russian, and captures the error stream during start-up. On Dispose it
 * resets the static localization settings and deletes the folder, so each test starts clean.
 */
using System;
using System.IO;
using System.Linq;
using Unity.Entities;
using Unity.NetCode;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.UIElements;
using Xunit;

namespace EVTATOR.Tests
{
    /// <summary>The client starts on its connection screen (Steam, client configuration, locale).</summary>
    public class ClientStartTests
    {
        /// <summary>
        /// Written into the client configuration and expected back in the view's endpoint text and
        /// in the connecting status.
        /// </summary>
        private const string Endpoint = "127.0.0.1:7979";
        private static readonly Locale English = Locale.CreateLocale("en");
        private static readonly Locale Russian = Locale.CreateLocale("ru");

        /// <summary>
        /// Runs once per process, so all three tests share this table.
        /// </summary>
        static ClientStartTests()
        {
            // The status line is a format of the stage and its detail; only the detail ({2}) is shown here.
            var table = ScriptableObject.CreateInstance<StringTable>();
            table.TableCollectionName = "Interface";
            table.LocaleIdentifier = English.Identifier;
            // The connection status format shows only its third argument, so the label holds just
            // the detail text.
            table.AddEntry("ConnectionStatusFormat", "{2}");
            // The version mismatch detail shows the application version first, then the configured
            // version.
            table.AddEntry("StatusIncompatibleVersionFormat", "app {0} config {1}");
            table.AddEntry("StatusConnectingFormat", "connecting {0}");
            LocalizationSettings.StringDatabase.AddTable(table);
        }

        [Fact]
        public void WithoutConfigurationTheScreenFailsAndTheLocaleCanBeChosen()
        {
            // No Steam file and no client configuration are written.
            using var client = new Client(steamAppId: null, clientVersion: null);
            var root = client.Screen;
            // Steam is skipped without its file and the views build; the worlds are the client's and the idle in-process server.
            Assert.Empty(client.Errors);
            Assert.NotNull(ClientServerBootstrap.ClientWorld);
            // The in-process server world exists, but its simulation group is disabled while no
            // game is hosted.
            Assert.False(ClientServerBootstrap.ServerWorld.GetExistingSystemManaged<SimulationSystemGroup>().Enabled);

            Assert.Equal("[StatusClientConfigurationUnavailable]", root.Q<Label>("statusLabel").text);
            Assert.True(root.Q<VisualElement>("connectionStatus").ClassListContains("status--negative"));
            Assert.False(root.Q<Button>("connectButton").enabledSelf);

            var locales = root.Q<VisualElement>("hubSettingsPanel").Q<DropdownField>("settingsLocaleDropdown");
            // Index 0 is English, added first; index 1 is Russian. Two frames let the selection
            // reach LocalizationSettings.
            Assert.Equal(0, locales.index);
            locales.index = 1;
            client.Frames(2);
            Assert.Same(Russian, LocalizationSettings.SelectedLocale);
        }

        [Fact]
        public void MatchingConfigurationAllowsConnectAndAnInvalidNameIsRefused()
        {
            // The configured version equals Application.version, so the versions match.
            using var client = new Client(steamAppId: null, clientVersion: Application.version);
            var root = client.Screen;
            var view = client.Object("ConnectionScreen").GetComponent<EVTATOR.UI.ConnectionScreenView>();
            Assert.Equal(Endpoint, view.EndpointText);
            Assert.Contains("Test Arena", root.Q<Label>("buildServerLabel").text);
            var connect = root.Q<Button>("connectButton");
            Assert.True(connect.enabledSelf);
            Assert.False(connect.ClassListContains("is-hidden"));
            Assert.True(root.Q<VisualElement>("connectionStatus").ClassListContains("status--neutral"));

            // The name is optional, but a control character is refused before any transport starts;
            // a valid one connects to the configured endpoint.
            root.Q<TextField>("playerNameInput").value = "Pilot\u0007";
            ((IEventHandler)connect).SendEvent(ClickEvent.GetPooled());
            client.Frames(1);
            Assert.Equal("[StatusInvalidPlayerName]", root.Q<Label>("statusLabel").text);
            Assert.True(root.Q<VisualElement>("connectionStatus").ClassListContains("status--negative"));
            // The refused name never reaches the transport, so the client world has no connection.
            Assert.False(ClientNetworkConnectionUtility.HasConnection(ClientServerBootstrap.ClientWorld));

            root.Q<TextField>("playerNameInput").value = "Pilot";
            ((IEventHandler)connect).SendEvent(ClickEvent.GetPooled());
            client.Frames(1);
            // The status switches to the connecting format with the configured endpoint, and a
            // connection now exists.
            Assert.Equal("connecting " + Endpoint, root.Q<Label>("statusLabel").text);
            Assert.True(ClientNetworkConnectionUtility.HasConnection(ClientServerBootstrap.ClientWorld));
        }

        [Fact]
        public void VersionMismatchBlocksConnectAndSteamAppId480IsRefused()
        {
            // Writes both files: Steam app id 480, and a client version that differs from
            // Application.version.
            using var client = new Client(steamAppId: 480, clientVersion: "9.9.9");
            var root = client.Screen;
            // The Steam app id 480 is logged as invalid, yet the screen still builds and reports
            // the version mismatch.
            Assert.Contains("Steam configuration appId is invalid.", client.Errors);
            Assert.Equal($"app {Application.version} config 9.9.9", root.Q<Label>("statusLabel").text);
            Assert.True(root.Q<VisualElement>("connectionStatus").ClassListContains("status--negative"));
            Assert.False(root.Q<Button>("connectButton").enabledSelf);
        }

        /// <summary>A client host started in a fresh folder holding the given Steam and client configuration files.</summary>
        private sealed class Client : IDisposable
        {
            /// <summary>
            /// A fresh GUID folder per client, so files from earlier tests cannot leak in.
            /// </summary>
            private readonly string folder = Path.Combine(Path.GetTempPath(), "evtator-client-" + Guid.NewGuid().ToString("N"));
            private readonly UnityPlayer.Host host;
            private readonly StringWriter errors = new StringWriter();

            public Client(int? steamAppId, string clientVersion)
            {
                Directory.CreateDirectory(folder);
                // Each file is written only when its argument is given, which lets a test leave
                // either one out.
                if (steamAppId != null)
                    File.WriteAllText(Path.Combine(folder, "steam-config.json"), $"{{\"schemaVersion\":1,\"appId\":{steamAppId}}}");
                if (clientVersion != null)
                {
                    // The certificate file that caCertificatePath in the client configuration
                    // points to.
                    File.WriteAllText(Path.Combine(folder, "ca.pem"), "-----BEGIN CERTIFICATE-----\nAA==\n-----END CERTIFICATE-----\n");
                    File.WriteAllText(Path.Combine(folder, "client-config.json"),
                        "{\"schemaVersion\":1,\"displayName\":\"Test Arena\",\"endpoint\":\"" + Endpoint + "\",\"serverName\":\"arena.test\"," +
                        "\"statusUrl\":\"http://127.0.0.1:9/status\",\"clientVersion\":\"" + clientVersion + "\",\"caCertificatePath\":\"ca.pem\"}");
                }
                LocalizationSettings.AvailableLocales.AddLocale(English);
                LocalizationSettings.AvailableLocales.AddLocale(Russian);
                // English is the project locale, so the locale dropdown starts at index 0.
                LocalizationSettings.ProjectLocale = English;

                var console = Console.Error;
                // Errors are captured only during Start and the first three frames, which is when
                // the screen is built.
                Console.SetError(errors);
                try
                {
                    host = UnityPlayer.Host.Start(new UnityPlayer.HostOptions { Root = folder });
                    Frames(3);
                }
                finally
                {
                    Console.SetError(console);
                }
            }

            public string Errors => errors.ToString();

            public VisualElement Screen => Object("ConnectionScreen").GetComponent<PanelRenderer>().rootVisualElement;

            /// <summary>
            /// Single throws unless exactly one scene object has the name.
            /// </summary>
            public GameObject Object(string name) => host.SceneObjects.Single(o => o.name == name);

            public void Frames(int count)
            {
                for (int frame = 0; frame < count; frame++)
                    host.Frame();
            }

            public void Dispose()
            {
                host?.Shutdown();
                // The localization settings are static, so they are reset here; otherwise the next
                // test would inherit this test's locales and selection.
                LocalizationSettings.SelectedLocale = null;
                LocalizationSettings.ProjectLocale = null;
                LocalizationSettings.AvailableLocales.Locales.Clear();
                Directory.Delete(folder, true);
            }
        }
    }
}
