using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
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
    /// <summary>The client's presentation before a player is connected: settings (P26), public status (P3), audio (P32).</summary>
    public class PresentationTests
    {
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
        private static readonly Locale English = Locale.CreateLocale("en");

        static PresentationTests()
        {
            var table = ScriptableObject.CreateInstance<StringTable>();
            table.TableCollectionName = "Interface";
            table.LocaleIdentifier = English.Identifier;
            table.AddEntry("ConnectionServerStateReady", "ready");
            table.AddEntry("ConnectionServerStatusFormat", "{0} {1}/{2}");
            table.AddEntry("ConnectionServerStatusUnavailable", "unavailable");
            LocalizationSettings.StringDatabase.AddTable(table);
        }

        [Fact]
        public void SavedSettingsReachPlayerPrefsAndTheMixer()
        {
            using var client = new Client();
            var settings = client.Screen.Q<VisualElement>("hubSettingsPanel");
            settings.Q<Slider>("settingsSfx").value = 0.5f;
            ((IEventHandler)settings.Q<Button>("settingsClose")).SendEvent(ClickEvent.GetPooled());

            var saved = File.ReadAllText(Path.Combine(client.Folder, "PersistentData", "PlayerPrefs.json"));
            Assert.Equal(0.5f, (float)Newtonsoft.Json.Linq.JObject.Parse(saved)["Floats"]["evtator.settings.sfx"]);
            var mixer = (UnityEngine.Audio.AudioMixer)typeof(EVTATOR.UI.ConnectionScreenView)
                .GetField("gameAudioMixer", Private)
                .GetValue(client.Object("ConnectionScreen").GetComponent<EVTATOR.UI.ConnectionScreenView>());
            Assert.True(mixer.GetFloat("SfxVolume", out float sfx));
            Assert.Equal(-6.02f, sfx, 2);
            Assert.True(mixer.GetFloat("MasterVolume", out float master));
            Assert.Equal(0f, master, 3);
        }

        [Fact]
        public void PublicStatusShowsAFreshStatusAndUnavailableAfterThreeFailures()
        {
            using var listener = new HttpListener();
            int port = FreePort();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            bool healthy = true;
            var serving = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var context = listener.GetContext();
                        var body = Encoding.UTF8.GetBytes(PublicServerStatusJson.Serialize(new PublicServerStatusSnapshot(
                            "arena.test", "READY", PublicServerAccessMode.InviteOnly, true, 3, 40, Application.version,
                            healthy ? DateTimeOffset.UtcNow : DateTimeOffset.UtcNow.AddSeconds(-20))));
                        context.Response.OutputStream.Write(body);
                        context.Response.Close();
                    }
                }
                catch (HttpListenerException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true };
            serving.Start();

            using var client = new Client($"http://127.0.0.1:{port}/status");
            var status = client.Screen.Q<Label>("serverStatusLabel");
            Assert.True(client.FramesUntil(() => status.text == "ready 3/40", TimeSpan.FromSeconds(3)), status.text);

            // Stale documents (20 s old) fail; the status holds through two failures and turns at the third.
            healthy = false;
            client.FramesUntil(() => false, TimeSpan.FromSeconds(11));
            Assert.Equal("ready 3/40", status.text);
            Assert.True(client.FramesUntil(() => status.text == "unavailable", TimeSpan.FromSeconds(6)), status.text);
        }

        [Fact]
        public void AudioDirectorAdmitsCuesByPriority()
        {
            using var client = new Client();
            var low = Cue("cue.engine", 10);
            var other = Cue("cue.hum", 10);
            var high = Cue("cue.explosion", 90);
            var audio = ScriptableObject.CreateInstance<GameAudioDefinition>();
            ArenaBuilder.Set(audio, "maxVoices", 2);
            var listener = new GameObject("AudioListener");
            listener.SetActive(false);
            var director = listener.AddComponent<AudioDirector>();
            ArenaBuilder.Set(director, "configuration", audio);
            listener.SetActive(true);
            client.Frames(1);

            try
            {
                // Two quiet cues take both voices; a louder one takes the place of one of them; a quiet one is refused.
                Assert.True(director.PlayOneShot(low, Vector3.zero, 1));
                Assert.True(director.PlayOneShot(low, Vector3.zero, 2));
                Assert.True(director.PlayOneShot(high, Vector3.zero, 3));
                Assert.False(director.PlayOneShot(other, Vector3.zero, 4));
                var pool = (GameObject)typeof(AudioDirector).GetField("voicePoolRoot", Private).GetValue(director);
                var clips = pool.GetComponentsInChildren<AudioSource>().Select(source => source.clip?.name).Where(name => name != null);
                Assert.Equal(new[] { "cue.engine", "cue.explosion" }, clips.Order());
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(listener);
            }
        }

        private static AudioCueDefinition Cue(string id, int priority)
        {
            var cue = ScriptableObject.CreateInstance<AudioCueDefinition>();
            cue.name = id;
            ArenaBuilder.Set(cue, "oneShotClips", new[] { new AudioClip { name = id } });
            ArenaBuilder.Set(cue, "priority", priority);
            ArenaBuilder.Set(cue, "maxConcurrent", 2);
            ArenaBuilder.Set(cue, "overflowPolicy", AudioCueOverflowPolicy.ReplaceLowerPriority);
            return cue;
        }

        private static int FreePort()
        {
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>A client host started in a fresh folder; with a status URL, a client configuration that polls it.</summary>
        private sealed class Client : IDisposable
        {
            private readonly UnityPlayer.Host host;

            public Client(string statusUrl = null)
            {
                Folder = Path.Combine(Path.GetTempPath(), "evtator-presentation-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(Folder);
                if (statusUrl != null)
                {
                    File.WriteAllText(Path.Combine(Folder, "ca.pem"), "-----BEGIN CERTIFICATE-----\nAA==\n-----END CERTIFICATE-----\n");
                    File.WriteAllText(Path.Combine(Folder, "client-config.json"),
                        "{\"schemaVersion\":1,\"displayName\":\"Test Arena\",\"endpoint\":\"127.0.0.1:7979\",\"serverName\":\"arena.test\"," +
                        "\"statusUrl\":\"" + statusUrl + "\",\"clientVersion\":\"" + Application.version + "\",\"caCertificatePath\":\"ca.pem\"}");
                }
                LocalizationSettings.AvailableLocales.AddLocale(English);
                LocalizationSettings.ProjectLocale = English;
                host = UnityPlayer.Host.Start(new UnityPlayer.HostOptions { Root = Folder });
                Frames(3);
            }

            public string Folder { get; }

            public VisualElement Screen => Object("ConnectionScreen").GetComponent<PanelRenderer>().rootVisualElement;

            public World ClientWorld => ClientServerBootstrap.ClientWorld;

            public GameObject Object(string name) => host.SceneObjects.Single(o => o.name == name);

            public void Frames(int count)
            {
                for (int frame = 0; frame < count; frame++)
                    host.Frame();
            }

            /// <summary>Runs frames in real time until the condition holds or the time is up; answers whether it held.</summary>
            public bool FramesUntil(Func<bool> condition, TimeSpan limit)
            {
                var clock = System.Diagnostics.Stopwatch.StartNew();
                while (clock.Elapsed < limit)
                {
                    host.Frame();
                    if (condition())
                        return true;
                    Thread.Sleep(10);
                }
                return false;
            }

            public void Dispose()
            {
                host.Shutdown();
                LocalizationSettings.SelectedLocale = null;
                LocalizationSettings.ProjectLocale = null;
                LocalizationSettings.AvailableLocales.Locales.Clear();
                Directory.Delete(Folder, true);
            }
        }
    }
}
