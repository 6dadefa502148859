// Part of the Unity stand-in: the host's player loop (see README, stubs/).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using EVTATOR;
using EVTATOR.UI;
using Unity.Entities;
using Unity.NetCode;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.StandIn;
using UnityEngine.UIElements;

namespace UnityPlayer
{
    /// <summary>The host's command line (see <see cref="Program"/>).</summary>
    public sealed class HostOptions
    {
        public bool Server { get; set; }
        public int Frames { get; set; }
        public string Root { get; set; } = Environment.CurrentDirectory;

        public static HostOptions Parse(string[] args)
        {
            var options = new HostOptions();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "-server")
                    options.Server = true;
                else if (args[i] == "-frames" && i + 1 < args.Length)
                    options.Frames = int.Parse(args[++i]);
                else if (args[i] == "-root" && i + 1 < args.Length)
                    options.Root = args[++i];
            }
            return options;
        }
    }

    /// <summary>
    /// Does the player's part: sets the Application folders, runs the game's [RuntimeInitializeOnLoadMethod]
    /// methods in Unity's order, lets Entities create the worlds through the game's bootstrap, and runs the
    /// player loop (worlds updated and MonoBehaviour messages sent each frame). As the client player it
    /// loads the client's first scene: its root objects are created from <see cref="LoadClientScene"/>.
    /// </summary>
    public sealed class Host
    {
        /// <summary>One frame of the loop; the netcode worlds take one simulation tick a frame.</summary>
        public const float FrameSeconds = 1f / 60f;

        /// <summary>The game's scripts, built as one assembly.</summary>
        public const string GameAssembly = "EVTATOR";

        /// <summary>The folder beside the host that holds the game's views (.uxml), copied from beside their document classes.</summary>
        public const string ViewsFolder = "Views";

        private readonly bool server;
        private readonly List<GameObject> sceneObjects;

        private Host(bool server, List<GameObject> sceneObjects)
        {
            this.server = server;
            this.sceneObjects = sceneObjects;
        }

        /// <summary>The root objects of the first scene (client: the game UI overlay and the connection screen).</summary>
        public IReadOnlyList<GameObject> SceneObjects => sceneObjects;

        public static Host Start(HostOptions options)
        {
            HostApplication.SetRoot(options.Root);
            HostApplication.QuitRequested = false;
            ClientServerBootstrap.RequestedPlayType = options.Server
                ? ClientServerBootstrap.PlayType.Server
                : ClientServerBootstrap.PlayType.ClientAndServer;

            // The player loads the game's assembly (EVTATOR) before anything runs, as Unity loads its scripts.
            var game = Assembly.Load(GameAssembly);
            RunInitializeMethods(game, RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.BeforeSceneLoad);
            DefaultWorldInitialization.Initialize("Default World");
            var sceneObjects = options.Server ? new List<GameObject>() : LoadClientScene();
            RunInitializeMethods(game, RuntimeInitializeLoadType.AfterSceneLoad);
            return new Host(options.Server, sceneObjects);
        }

        /// <summary>
        /// The client's first scene: the game UI overlay (HUD view on its panel with its button feedback and
        /// localization scope, the HUD, network, warp-arrival and death-overlay controllers, the progression HUD the
        /// overlay closes on Escape) and the connection screen
        /// (its view on a panel built from ConnectionScreenDocument.uxml with the game's audio mixer, the text-focus
        /// input bridge, and NetworkConnectionController with the references the scene gives it). Keyboard and mouse
        /// are the client's devices.
        /// </summary>
        private static List<GameObject> LoadClientScene()
        {
            if (Keyboard.current == null)
                InputSystem.AddDevice<Keyboard>();
            if (Mouse.current == null)
                InputSystem.AddDevice<Mouse>();

            var gameUi = new GameObject("GameUi");
            gameUi.SetActive(false);
            gameUi.AddComponent<PanelRenderer>().visualTreeAsset = LoadView("PlayerHudDocument");
            gameUi.AddComponent<UiToolkitActionFeedback>();
            var localization = gameUi.AddComponent<UiLocalizationScope>();
            gameUi.AddComponent<PlayerHudView>();
            gameUi.AddComponent<PlayerHudController>();
            gameUi.AddComponent<NetworkPerformanceHudController>();
            gameUi.AddComponent<WarpEntryHudController>();
            gameUi.AddComponent<PlayerProgressionHudController>();
            var overlay = gameUi.AddComponent<GameUiOverlayController>();
            var majorEvents = gameUi.AddComponent<PlayerMajorEventHudController>();
            SetReference(majorEvents, "overlayController", overlay);
            SetReference(majorEvents, "localization", localization);

            var connection = new GameObject("ConnectionScreen");
            connection.SetActive(false);
            connection.AddComponent<PanelRenderer>().visualTreeAsset = LoadView("ConnectionScreenDocument");
            var view = connection.AddComponent<ConnectionScreenView>();
            SetReference(view, "gameAudioMixer", new UnityEngine.Audio.AudioMixer { name = "GameAudioMixer" });
            connection.AddComponent<UiToolkitInputRequestBridge>();
            var controller = connection.AddComponent<NetworkConnectionController>();
            SetReference(controller, "connectionView", view);
            SetReference(controller, "gameUiController", overlay);

            gameUi.SetActive(true);
            connection.SetActive(true);
            return new List<GameObject> { gameUi, connection };
        }

        private static VisualTreeAsset LoadView(string name) =>
            VisualTreeAsset.LoadFromFile(Path.Combine(AppContext.BaseDirectory, ViewsFolder, name + ".uxml"));

        /// <summary>Sets a serialized reference, as the scene file does.</summary>
        private static void SetReference(object component, string field, object value) =>
            component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);

        /// <summary>Runs frames until <paramref name="frames"/> (0: no limit), a stop request or Application.Quit.</summary>
        public void Run(int frames, CancellationToken stop)
        {
            var clock = Stopwatch.StartNew();
            for (int frame = 0; (frames <= 0 || frame < frames) && !stop.IsCancellationRequested && !HostApplication.QuitRequested; frame++)
            {
                Frame();
                if (frames <= 0)
                {
                    var ahead = TimeSpan.FromSeconds((frame + 1) * FrameSeconds) - clock.Elapsed;
                    if (ahead > TimeSpan.Zero)
                        Thread.Sleep(ahead);
                }
            }
        }

        public void Frame()
        {
            PlayerLoop.BeginFrame(FrameSeconds);
            if (!server)
                InputSystem.Update();
            foreach (var world in World.All.ToList())
            {
                if (world.IsCreated)
                    world.Update();
            }
            PlayerLoop.Update();
            PlayerLoop.LateUpdate();
            PlayerLoop.EndFrame();
        }

        /// <summary>Ends the scene's objects and the worlds as the player does on quit.</summary>
        public void Shutdown()
        {
            foreach (var root in sceneObjects)
                UnityEngine.Object.DestroyImmediate(root);
            foreach (var world in World.All.ToList())
            {
                if (world.IsCreated)
                    world.Dispose();
            }
        }

        /// <summary>Runs the game's [RuntimeInitializeOnLoadMethod] methods of the given load types, in that order.</summary>
        private static void RunInitializeMethods(Assembly game, params RuntimeInitializeLoadType[] loadTypes)
        {
            var methods = new List<(RuntimeInitializeLoadType, MethodInfo)>();
            foreach (var type in game.GetTypes())
            {
                foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var attribute = method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                    if (attribute != null && loadTypes.Contains(attribute.loadType))
                        methods.Add((attribute.loadType, method));
                }
            }
            foreach (var (_, method) in methods.OrderBy(m => Array.IndexOf(loadTypes, m.Item1)))
                method.Invoke(null, null);
        }
    }
}
