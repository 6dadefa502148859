using System;
using System.IO;
using System.Linq;
using Unity.Entities;
using Unity.NetCode;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;
using Xunit;

namespace EVTATOR.Tests
{
    /// <summary>
    /// The in-session HUD on state replicated from the client's in-process server with a
    /// baked arena: damage, kills and resources are made by the server's own systems.
    /// </summary>
    public class HudTests
    {
        [Fact]
        public void HudShowsTheLocalShipsHealthWithItsToneTheLevelProgressAndTranslatedText()
        {
            // The project's locale with a supplied Interface table.
            var locale = UnityEngine.Localization.Locale.CreateLocale("de");
            var table = ScriptableObject.CreateInstance<UnityEngine.Localization.Tables.StringTable>();
            table.TableCollectionName = "Interface";
            table.LocaleIdentifier = locale.Identifier;
            table.AddEntry(nameof(EVTATOR.UI.UiTextKey.FireControlAutomatic), "Automatisch");
            UnityEngine.Localization.Settings.LocalizationSettings.StringDatabase.AddTable(table);
            UnityEngine.Localization.Settings.LocalizationSettings.ProjectLocale = locale;
            using var game = new Game();
            game.Join("Pilot");
            game.WaitForWarpArrival();
            var ship = game.Ship;
            float maximum = game.Server.GetComponentData<Health>(ship).Maximum;
            game.Damage(ship, ship, maximum * 0.7f);
            var progression = game.Arena.Catalog.LevelProgression;
            int first = progression.CalculateThreshold(1), second = progression.CalculateThreshold(2);
            game.Server.SetComponentData(game.Session, new ActorResources { Value = first + (second - first) / 2 });
            game.Frames(6);

            var health = game.Hud.Q<VisualElement>("healthState");
            Assert.Equal($"{Mathf.RoundToInt(maximum * 0.3f)} / {Mathf.RoundToInt(maximum)}", game.Hud.Q<Label>("healthValue").text);
            Assert.True(health.ClassListContains("status--warning"));
            Assert.Equal("1", game.Hud.Q<Label>("levelValue").text);
            Assert.Equal($"{(second - first) / 2} / {second - first}", game.Hud.Q<Label>("levelProgressValue").text);
            Assert.Equal(50f, game.Hud.Q<ProgressBar>("levelProgress").value, 0);
            Assert.Equal("Automatisch", game.Hud.Q<Button>("fireControlButton").text);
        }

        [Fact]
        public void KillingAnEnemyShipAddsAKillFeedLineAPersonalKillInAccentAndALevelUpNotice()
        {
            using var game = new Game();
            game.Join("Pilot");
            game.WaitForWarpArrival();
            var ship = game.Ship;
            byte team = game.Server.GetComponentData<TeamId>(game.Session).Value;
            Entity enemy;
            using (var ships = game.Server.CreateEntityQuery(ComponentType.ReadOnly<ShipTag>(), ComponentType.ReadOnly<ActorOwner>(), ComponentType.ReadOnly<TeamId>()))
                enemy = ships.ToEntityArray(Unity.Collections.Allocator.Temp).ToArray().First(e => game.Server.GetComponentData<TeamId>(e).Value != team);
            var enemyOwner = game.Server.GetComponentData<ActorOwner>(enemy).Value;
            var enemySession = game.Server.GetComponentData<BotSessionLink>(enemyOwner).Session;
            string enemyName = game.Server.GetComponentData<PlayerName>(enemySession).Value.ToString();
            game.Server.SetComponentData(enemyOwner, new ActorResources { Value = 100000 });
            game.Frames(4);

            game.Damage(enemy, ship, 1000000f);
            // An asteroid scraping the ship in the same frame hits it after the killing blow and takes no credit.
            using (var asteroids = game.Server.CreateEntityQuery(ComponentType.ReadOnly<AsteroidTag>()))
                game.Damage(enemy, asteroids.ToEntityArray(Unity.Collections.Allocator.Temp)[0], 1f);
            game.Frames(24); // past the ship's terminal delay (0.3 s) and the notification's trip

            var row = Assert.Single(All<VisualElement>(game.Hud.Q<VisualElement>("killFeed"), "hud-kill-row"));
            Assert.Equal(new[] { "Pilot", enemyName }, All<Label>(row, "hud-kill-name").Select(l => l.text));
            var notices = All<VisualElement>(game.Hud, "hud-notification");
            Assert.Contains(notices, n => n.ClassListContains("status--accent") && n.Q<Label>().text == "[NotificationShipDestroyedFormat]");
            Assert.Contains(notices, n => n.Q<Label>().text.StartsWith("[LevelUp"));
        }

        [Fact]
        public void LeaderboardRowsFollowTeamAndPlayerResources()
        {
            using var game = new Game();
            game.Join("Pilot");
            byte team = game.Server.GetComponentData<TeamId>(game.Session).Value;
            Entity enemyBot;
            using (var bots = game.Server.CreateEntityQuery(ComponentType.ReadOnly<AiAgent>(), ComponentType.ReadOnly<BotSessionLink>(), ComponentType.ReadOnly<TeamId>()))
                enemyBot = bots.ToEntityArray(Unity.Collections.Allocator.Temp).ToArray().First(e => game.Server.GetComponentData<TeamId>(e).Value != team);
            string enemyName = game.Server.GetComponentData<PlayerName>(game.Server.GetComponentData<BotSessionLink>(enemyBot).Session).Value.ToString();

            game.Server.SetComponentData(game.Session, new ActorResources { Value = 300 });
            game.Server.SetComponentData(enemyBot, new ActorResources { Value = 100 });
            game.Frames(6);
            Assert.Equal(new[] { ("Pilot", "300", true), (enemyName, "100", false) }, game.Rows("playerRows").Take(2));
            // Team rows: the local team (its bot has nothing) scores the player's 300 and leads the enemy's 100.
            Assert.Equal(new[] { ("300", true), ("100", false) }, game.Rows("teamRows").Select(r => (r.Score, r.Local)));

            game.Server.SetComponentData(enemyBot, new ActorResources { Value = 500 });
            game.Frames(6);
            Assert.Equal(new[] { (enemyName, "500", false), ("Pilot", "300", true) }, game.Rows("playerRows").Take(2));
            Assert.Equal(new[] { ("500", false), ("300", true) }, game.Rows("teamRows").Select(r => (r.Score, r.Local)));
        }

        [Fact]
        public void TutorialAdvancesFromHubControlsToConnectAndThroughItsArenaSteps()
        {
            using var game = new Game();
            string Objective(VisualElement root) => root.Q<Label>("tutorialObjective").text;
            Assert.Equal("[TutorialHubControls]", Objective(game.Screen));
            var right = Keyboard.current[Key.D];
            InputSystem.Press(right);
            game.Frames(2);
            InputSystem.Release(right);
            Assert.Equal("[TutorialHubConnect]", Objective(game.Screen));
            Assert.Equal((int)FirstRunTutorialStep.HubConnect, PlayerPrefs.GetInt("evtator.ui.tutorial.step"));

            game.Join("Pilot");
            game.WaitForWarpArrival();
            game.Frames(2);
            Assert.Equal("[TutorialArenaDestroyAsteroid]", Objective(game.Hud));

            // The player's shot breaks an asteroid placed beside the ship; its pickup is drawn in and collected.
            var ship = game.Ship;
            Entity asteroid;
            using (var asteroids = game.Server.CreateEntityQuery(ComponentType.ReadOnly<AsteroidTag>(), ComponentType.ReadOnly<Health>()))
                asteroid = asteroids.ToEntityArray(Unity.Collections.Allocator.Temp)[0];
            var near = game.Server.GetComponentData<Unity.Transforms.LocalTransform>(ship).Position + new Unity.Mathematics.float3(3f, 0f, 0f);
            game.Server.SetComponentData(asteroid, Unity.Transforms.LocalTransform.FromPosition(near));
            game.Damage(asteroid, ship, 1000f);
            game.Frames(2);
            Assert.Equal("[TutorialArenaCollectResource]", Objective(game.Hud));
            game.Frames(30);
            Assert.Equal("[TutorialArenaMineForUpgrade]", Objective(game.Hud));

            // Mined up to the first level, the point is spent on the upgrade row of the opened panel.
            game.Server.SetComponentData(game.Session, new ActorResources { Value = game.Arena.Catalog.LevelProgression.CalculateThreshold(1) });
            game.Frames(4);
            Assert.Equal("[TutorialArenaApplyUpgrade]", Objective(game.Hud));
            game.Click(game.Hud.Q<Button>("upgradesButton"));
            game.Click(game.Hud.Q<Button>(className: "hud-upgrade-row"));
            game.Frames(4);
            // The server applies the upgrade; the rank reaching the client completes the tutorial.
            Assert.Equal(1, game.Server.GetBuffer<PlayerUpgradeRank>(game.Session)[0].Rank);
            Assert.Equal((int)FirstRunTutorialStep.Complete, PlayerPrefs.GetInt("evtator.ui.tutorial.step"));
        }

        private static System.Collections.Generic.List<T> All<T>(VisualElement root, string className) where T : VisualElement
        {
            var found = new System.Collections.Generic.List<T>();
            root.Query<T>(className: className).ToList(found);
            return found;
        }

        /// <summary>
        /// The client player started in a fresh folder with a matching client configuration; the arena is
        /// baked into its server and client worlds, as one subscene is loaded into both. The GameUi object is the
        /// host's, with what its scene places on it; the progression HUD is given the arena's catalog.
        /// </summary>
        private sealed class Game : IDisposable
        {
            private readonly string folder = Path.Combine(Path.GetTempPath(), "evtator-hud-" + Guid.NewGuid().ToString("N"));
            private readonly UnityPlayer.Host host;

            public Game()
            {
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "ca.pem"), "-----BEGIN CERTIFICATE-----\nAA==\n-----END CERTIFICATE-----\n");
                File.WriteAllText(Path.Combine(folder, "client-config.json"),
                    "{\"schemaVersion\":1,\"displayName\":\"Test Arena\",\"endpoint\":\"127.0.0.1:7979\",\"serverName\":\"arena.test\"," +
                    "\"statusUrl\":\"\",\"clientVersion\":\"" + Application.version + "\",\"caCertificatePath\":\"ca.pem\"}");
                host = UnityPlayer.Host.Start(new UnityPlayer.HostOptions { Root = folder });
                Arena = ArenaBuilder.Build();
                // The ship prefab a scene holds carries its health (the builder's minimal ship leaves it out).
                if (Arena.Ship.Prefab.GetComponent<HealthAuthoring>() == null)
                    Arena.Ship.Prefab.AddComponent<HealthAuthoring>();
                Arena.BakeInto(ClientServerBootstrap.ServerWorld);
                Arena.BakeInto(ClientServerBootstrap.ClientWorld);
                var gameUi = Object("GameUi");
                ArenaBuilder.Set(gameUi.GetComponent<PlayerProgressionHudController>(), "balanceCatalog", Arena.Catalog);
                Frames(2);
            }

            public Arena Arena { get; }
            public EntityManager Server => ClientServerBootstrap.ServerWorld.EntityManager;
            public EntityManager Client => ClientServerBootstrap.ClientWorld.EntityManager;
            public VisualElement Screen => Object("ConnectionScreen").GetComponent<PanelRenderer>().rootVisualElement;
            public VisualElement Hud => Object("GameUi").GetComponent<PanelRenderer>().rootVisualElement;
            public bool IsConnectedScreen => Screen.Q<VisualElement>("connectionScreen").ClassListContains("is-hidden");

            /// <summary>The player's session (bots' sessions left out).</summary>
            public Entity Session
            {
                get
                {
                    using var sessions = Server.CreateEntityQuery(ComponentType.ReadOnly<PlayerSessionId>(), ComponentType.Exclude<BotSessionTag>());
                    return sessions.GetSingletonEntity();
                }
            }

            public Entity Ship => Server.GetComponentData<PlayerSessionShip>(Session).Value;

            /// <summary>Enters the name and presses Host, then runs until the screen shows Connected (at most 10 s).</summary>
            public void Join(string name)
            {
                Screen.Q<TextField>("playerNameInput").value = name;
                Click(Screen.Q<Button>("hostButton"));
                var clock = System.Diagnostics.Stopwatch.StartNew();
                while (clock.Elapsed.TotalSeconds < 10 && !IsConnectedScreen)
                    host.Frame();
                Assert.True(IsConnectedScreen);
            }

            /// <summary>Runs until the ship's warp arrival ends and it takes input and damage.</summary>
            public void WaitForWarpArrival()
            {
                for (int frame = 0; frame < 600 && Server.IsComponentEnabled<GameplaySuppressed>(Ship); frame++)
                    host.Frame();
                Assert.False(Server.IsComponentEnabled<GameplaySuppressed>(Ship));
            }

            /// <summary>A hit as the damage systems read it: a damage event on the server's combat event stream.</summary>
            public void Damage(Entity target, Entity source, float value)
            {
                using var stream = Server.CreateEntityQuery(ComponentType.ReadOnly<CombatEventStreamTag>());
                Server.GetBuffer<DamageEvent>(stream.GetSingletonEntity()).Add(new DamageEvent { Target = target, Source = source, Value = value });
            }

            public void Click(Button button) => ((IEventHandler)button).SendEvent(ClickEvent.GetPooled());

            public void Frames(int count)
            {
                for (int frame = 0; frame < count; frame++)
                    host.Frame();
            }

            /// <summary>The ranking rows of a list, top first: name, score, flagged as the local player's.</summary>
            public (string Name, string Score, bool Local)[] Rows(string list) =>
                All<VisualElement>(Hud.Q<VisualElement>(list), "hud-ranking-row")
                    .Select(r => (r.Q<Label>(className: "hud-ranking-name").text, r.Q<Label>(className: "hud-ranking-score").text, r.ClassListContains("is-local")))
                    .ToArray();

            public GameObject Object(string name) => host.SceneObjects.Single(o => o.name == name);

            public void Dispose()
            {
                host?.Shutdown();
                UnityEngine.Localization.Settings.LocalizationSettings.ProjectLocale = null;
                Directory.Delete(folder, true);
            }
        }
    }
}
