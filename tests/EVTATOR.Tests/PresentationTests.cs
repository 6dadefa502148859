/*
 * Runs xUnit checks on the client's presentation before any player connects: settings saved to
 * player prefs and an audio mixer, the public status poll against a local HTTP listener, audio
 * voice admission, replay recording and playback, a timeline over the replay, the gameplay and hub
 * cameras, and the presenters that turn client-world entities into scene objects. Each test makes
 * a Client, which starts the host in a fresh temporary folder and resets the static localization
 * settings when disposed. Most tests bake the arena into the client world and then instantiate
 * ghost-like entities from the baked prefabs. Scene objects are built inactive by Scene and get
 * their private serialized fields through ArenaBuilder.Set before activation, so their start-up
 * code sees the references. Field reads private fields back out for assertions, and tests destroy
 * the objects they create in finally blocks or through disposables.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using Unity.Cinemachine;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UIElements;
using Xunit;

namespace EVTATOR.Tests
{
    /// <summary>
    /// The client's presentation before a player is connected: settings, public status, audio,
    /// camera, presenters on replicated-like entities of a baked arena, the hub ship, replay and timeline.
    /// </summary>
    public class PresentationTests
    {
        /// <summary>
        /// Binding flags for Field: instance members that are not public, which covers the private
        /// serialized fields the tests read back.
        /// </summary>
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
        /// <summary>
        /// One English locale shared by the static table and every Client; each Client adds it to
        /// the available locales and makes it the project locale.
        /// </summary>
        private static readonly Locale English = Locale.CreateLocale("en");

        /// <summary>
        /// Runs once before the class's first test, and the string database is static, so the table
        /// registered here stays for every test. The status format puts the localized state in {0}
        /// and the snapshot's 3 and 40 in {1}/{2}, giving the "ready 3/40" that the status test
        /// waits for.
        /// </summary>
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
            // The preferences file is read with no frame run after the close click, so the save
            // has to happen during that click.
            using var client = new Client();
            ((IEventHandler)client.Screen.Q<Button>("settingsOpenButton")).SendEvent(ClickEvent.GetPooled());
            var settings = client.Screen.Q<VisualElement>("hubSettingsPanel");
            settings.Q<Slider>("settingsSfx").value = 0.5f;
            ((IEventHandler)settings.Q<Button>("settingsClose")).SendEvent(ClickEvent.GetPooled());

            // The host keeps player prefs as JSON under PersistentData in the client's folder; the
            // float is found under the Floats object by its key.
            var saved = File.ReadAllText(Path.Combine(client.Folder, "PersistentData", "PlayerPrefs.json"));
            Assert.Equal(0.5f, (float)Newtonsoft.Json.Linq.JObject.Parse(saved)["Floats"]["evtator.settings.sfx"]);
            // The mixer is the view's private serialized field, read back through reflection.
            var mixer = Field<UnityEngine.Audio.AudioMixer>(client.Object("ConnectionScreen").GetComponent<EVTATOR.UI.ConnectionScreenView>(), "gameAudioMixer");
            Assert.True(mixer.GetFloat("SfxVolume", out float sfx));
            // -6.02 is 20·log10(0.5), the slider's 0.5 in decibels to two places; the master level
            // was never touched and stays at 0 dB.
            Assert.Equal(-6.02f, sfx, 2);
            Assert.True(mixer.GetFloat("MasterVolume", out float master));
            Assert.Equal(0f, master, 3);
        }

        [Fact]
        public void PublicStatusShowsAFreshStatusAndUnavailableAfterThreeFailures()
        {
            // The listener is declared before the client, so the client is disposed first, and
            // disposing the listener afterwards ends the serving thread.
            using var listener = new HttpListener();
            int port = FreePort();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // Read by the serving thread on each request: true stamps each document with the
            // current time, false stamps it 20 s in the past.
            bool healthy = true;
            // Answers one request at a time until the listener stops. GetContext then throws
            // HttpListenerException or ObjectDisposedException, and either one ends the loop
            // quietly. IsBackground keeps the thread from holding the process open.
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

            // With a status URL, Client writes a configuration whose status poll points at this
            // listener.
            using var client = new Client($"http://127.0.0.1:{port}/status");
            var status = client.Screen.Q<Label>("serverStatusLabel");
            // Waits up to 3 s of real time for the first good poll; if it fails, the assertion
            // reports the label's last text.
            Assert.True(client.FramesUntil(() => status.text == "ready 3/40", TimeSpan.FromSeconds(3)), status.text);

            // Stale documents (20 s old) fail; the status holds through two failures and turns at the third.
            healthy = false;
            // A condition that never holds turns FramesUntil into a plain 11 s run of frames.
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
            // The director allows two voices in all. Each cue allows two at once and replaces a
            // lower priority when full, so the third and fourth calls run into the voice cap and
            // not into the cue's own limit.
            var audio = ScriptableObject.CreateInstance<GameAudioDefinition>();
            ArenaBuilder.Set(audio, "maxVoices", 2);
            var listener = new GameObject("AudioListener");
            // The object stays inactive while the configuration is set, so the director starts
            // with it only when the object is activated.
            listener.SetActive(false);
            var director = listener.AddComponent<AudioDirector>();
            ArenaBuilder.Set(director, "configuration", audio);
            listener.SetActive(true);
            // One frame runs after activation before any cue is played.
            client.Frames(1);

            try
            {
                // Two quiet cues take both voices; a louder one takes the place of one of them; a quiet one is refused.
                Assert.True(director.PlayOneShot(low, Vector3.zero, 1));
                Assert.True(director.PlayOneShot(low, Vector3.zero, 2));
                Assert.True(director.PlayOneShot(high, Vector3.zero, 3));
                Assert.False(director.PlayOneShot(other, Vector3.zero, 4));
                // The pool's sources show which clips hold voices. Sources with no clip are
                // dropped, and sorting the names makes the check independent of which voice was
                // reused.
                var pool = Field<GameObject>(director, "voicePoolRoot");
                var clips = pool.GetComponentsInChildren<AudioSource>().Select(source => source.clip?.name).Where(name => name != null);
                Assert.Equal(new[] { "cue.engine", "cue.explosion" }, clips.Order());
            }
            finally
            {
                // Runs before the client's using scope disposes the host.
                UnityEngine.Object.DestroyImmediate(listener);
            }
        }

        [Fact]
        public void ReplayRecordedForAFewFramesPlaysBackWithTheSameActors()
        {
            using var client = new Client();
            // Baking gives the client world the arena's prefabs and the catalog that the replay
            // player resolves definitions from.
            var arena = ArenaBuilder.BakeInto(client.ClientWorld);
            var manager = client.ClientWorld.EntityManager;
            Ghost<ShipTag>(manager, new float3(1f, 2f, 0f));
            Ghost<AsteroidTag>(manager, new float3(-3f, 0f, 0f), "asteroid.rock");
            // Records these two entities for about 0.2 s of real time.
            Record(client);

            // Built inactive so its catalog is set before it starts.
            var playerObject = Scene("ReplayPlayer", typeof(PresentationReplayPlayer));
            var player = playerObject.GetComponent<PresentationReplayPlayer>();
            ArenaBuilder.Set(player, "catalog", arena.Catalog);
            playerObject.SetActive(true);
            try
            {
                Assert.True(player.TryStartPlayback());
                // About 0.2 s were recorded; the loose 0.15 to 1.0 s range allows for real-time
                // frame timing.
                Assert.InRange(player.ReplayDurationSeconds, 0.15, 1.0);
                client.Frames(2);
                // views holds one scene object per replayed actor, keyed by int. Sorting the names
                // makes the check independent of dictionary order.
                var views = Field<Dictionary<int, GameObject>>(player, "views").Values;
                Assert.Equal(new[] { "Replay Asteroid 2 (asteroid.rock)", "Replay Ship 1 (ship.scout)" }, views.Select(view => view.name).Order());
                // The ship's view stands where the ghost was placed, so playback restores the
                // recorded pose.
                Assert.Equal(new Vector3(1f, 2f, 0f), views.Single(view => view.name.Contains("Ship")).transform.position);
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(playerObject);
            }
        }

        [Fact]
        public void ReplayRecorderKeptAcrossADisconnectRecordsTheNewClientWorld()
        {
            // Created before either client, so it outlives the first one; that is the case this
            // test covers.
            var recorder = new GameObject("ReplayRecorder").AddComponent<PresentationReplayRecorder>();
            var playerObject = Scene("ReplayPlayer", typeof(PresentationReplayPlayer));
            var player = playerObject.GetComponent<PresentationReplayPlayer>();
            try
            {
                // A recording in the first client world, which the disconnect disposes.
                using (var first = new Client())
                {
                    ArenaBuilder.BakeInto(first.ClientWorld);
                    Ghost<ShipTag>(first.ClientWorld.EntityManager, new float3(1f, 2f, 0f));
                    // This recording only has to start and stop inside the first world.
                    Assert.True(recorder.TryStartRecording());
                    recorder.StopRecording();
                }

                // The same recorder records the new client world, whose ship and asteroid play back.
                using var second = new Client();
                var arena = ArenaBuilder.BakeInto(second.ClientWorld);
                // A ship at (-4, 5), away from the first world's (1, 2), so the view's position
                // shows which world was recorded.
                Ghost<ShipTag>(second.ClientWorld.EntityManager, new float3(-4f, 5f, 0f));
                Ghost<AsteroidTag>(second.ClientWorld.EntityManager, new float3(-3f, 0f, 0f), "asteroid.rock");
                Assert.True(recorder.TryStartRecording());
                second.FramesUntil(() => false, TimeSpan.FromSeconds(0.2));
                recorder.StopRecording();
                ArenaBuilder.Set(player, "catalog", arena.Catalog);
                playerObject.SetActive(true);
                Assert.True(player.TryStartPlayback());
                second.Frames(2);
                var views = Field<Dictionary<int, GameObject>>(player, "views").Values;
                Assert.Equal(new[] { "Replay Asteroid 2 (asteroid.rock)", "Replay Ship 1 (ship.scout)" }, views.Select(view => view.name).Order());
                // (-4, 5) and not (1, 2): playback came from the new client world.
                Assert.Equal(new Vector3(-4f, 5f, 0f), views.Single(view => view.name.Contains("Ship")).transform.position);
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(playerObject);
                UnityEngine.Object.DestroyImmediate(recorder.gameObject);
            }
        }

        [Fact]
        public void TimelineRigTakesTheCameraAndFollowsTheReplayClock()
        {
            using var client = new Client();
            var arena = ArenaBuilder.BakeInto(client.ClientWorld);
            Ghost<ShipTag>(client.ClientWorld.EntityManager, new float3(0f, 0f, 0f));
            Record(client);

            // The gameplay camera with no follow target.
            var camera = CameraRig(null);
            // Starts disabled, so the rig enabling it shows that the timeline took the camera.
            var timelineCamera = new GameObject("TimelineCamera").AddComponent<CinemachineCamera>();
            timelineCamera.enabled = false;
            // The player, director and rig share one inactive object, so all their fields are set
            // before any of them starts.
            var capture = Scene("TimelineCapture", typeof(PresentationReplayPlayer), typeof(PlayableDirector), typeof(TimelineCaptureRig));
            var player = capture.GetComponent<PresentationReplayPlayer>();
            var director = capture.GetComponent<PlayableDirector>();
            var rig = capture.GetComponent<TimelineCaptureRig>();
            // An empty timeline: the checks are on its duration and on the director's clock, not
            // on tracks.
            var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
            director.playableAsset = timeline;
            ArenaBuilder.Set(player, "catalog", arena.Catalog);
            ArenaBuilder.Set(rig, "director", director);
            ArenaBuilder.Set(rig, "gameplayCameraFollow", camera.GetComponent<CameraFollow2D>());
            ArenaBuilder.Set(rig, "cinematicCameraController", timelineCamera);
            capture.SetActive(true);
            try
            {
                // The timeline plays over the replay: it takes the camera and runs on replay time, as long as the replay.
                Assert.True(player.TryStartPlayback());
                director.Play();
                // The camera is taken inside Play itself, before any frame runs.
                Assert.True(rig.IsTimelineCameraActive);
                Assert.True(timelineCamera.enabled);
                client.Frames(3);
                // While playing, the director's time is set by hand to the replay's time instead
                // of advancing on game time.
                Assert.Equal(DirectorUpdateMode.Manual, director.timeUpdateMode);
                Assert.True(player.ReplayTimeSeconds > 0d);
                Assert.Equal(player.ReplayTimeSeconds, director.time);
                // fixedDuration equals the replay's length, so the timeline lasts exactly as long
                // as the replay.
                Assert.Equal(player.ReplayDurationSeconds, timeline.fixedDuration);

                // Paused, a scrub of the timeline seeks the replay; stopped, the camera goes back to the game.
                Assert.True(player.TogglePause());
                client.Frames(1);
                // 0.05 s lies inside the roughly 0.2 s recording, so the seek target exists.
                director.time = 0.05d;
                client.Frames(1);
                // Equal to six decimals: while paused, the replay's clock follows the director's
                // time.
                Assert.Equal(0.05d, player.ReplayTimeSeconds, 6);
                director.Stop();
                Assert.False(rig.IsTimelineCameraActive);
                player.StopPlayback();
                // After the replay stops, one frame returns the director to game-time updates.
                client.Frames(1);
                Assert.Equal(DirectorUpdateMode.GameTime, director.timeUpdateMode);
            }
            finally
            {
                // The capture object goes first, then the cinematic camera, then the gameplay
                // camera and its rig.
                UnityEngine.Object.DestroyImmediate(capture);
                UnityEngine.Object.DestroyImmediate(timelineCamera.gameObject);
                DestroyRig(camera);
            }
        }

        [Fact]
        public void CameraFollowsTheLocalShipAndZoomsWithTheWheel()
        {
            using var client = new Client();
            var arena = ArenaBuilder.BakeInto(client.ClientWorld);
            var manager = client.ClientWorld.EntityManager;
            var ship = Ghost<ShipTag>(manager, new float3(4f, -2f, 0f));
            // Marks this ship as the local player's, the one the local ship presenter's object
            // follows.
            manager.AddComponent<GhostOwnerIsLocal>(ship);
            using var scene = new PresentationScene(arena);
            // Three frames let the presenter move its object to the ship and let the rig pick it
            // up.
            client.Frames(3);

            var shipTarget = scene.LocalShip.transform;
            var virtualCamera = Field<CinemachineCamera>(scene.Camera.GetComponent<CameraFollow2D>(), "gameplayCamera");
            var follow = virtualCamera.GetComponent<CinemachineFollow>();
            Assert.Same(shipTarget, virtualCamera.Follow);
            Assert.Equal(new Vector2(4f, -2f), (Vector2)shipTarget.position);
            // The rig sits on negative z behind the plane, so the distance is the negated z of the
            // offset.
            float distance = -follow.FollowOffset.z;
            Assert.True(distance > 0f);

            // A wheel step zooms in one step: the rig eases to a nearer distance and stays there.
            float zoom = GameplayCameraSessionState.NormalizedZoom;
            // Queues a scroll of +1 on the current mouse, which the next input update delivers.
            UnityEngine.InputSystem.InputSystem.QueueValue(UnityEngine.InputSystem.Mouse.current.scroll, new Vector2(0f, 1f));
            client.Frames(90);
            Assert.Equal(zoom + 0.08f, GameplayCameraSessionState.NormalizedZoom, 4);
            float zoomed = -follow.FollowOffset.z;
            Assert.True(zoomed < distance * 0.98f, $"{distance} -> {zoomed}");
            // Thirty more frames move it by less than 0.01, so the easing has settled.
            client.Frames(30);
            Assert.Equal(zoomed, -follow.FollowOffset.z, 2);

            // A collision's impulse shakes the camera off the rig's pose, not the rig.
            var cameraFollow = scene.Camera.GetComponent<CameraFollow2D>();
            // A default presentation definition is given to the follow controller before the
            // impulse is played.
            ArenaBuilder.Set(cameraFollow, "presentationDefinition", ScriptableObject.CreateInstance<CameraPresentationDefinition>());
            cameraFollow.PlayCollisionImpulse(8f);
            client.Frames(2);
            // The virtual camera keeps the rig's pose, while the real camera, placed by the brain,
            // is displaced by the shake.
            Assert.NotEqual(virtualCamera.transform.position, Camera.main.transform.position);
        }

        [Fact]
        public void PresentersMakeOneViewPerReplicatedShipProjectileAsteroidAndPickup()
        {
            using var client = new Client();
            var arena = ArenaBuilder.BakeInto(client.ClientWorld);
            var manager = client.ClientWorld.EntityManager;
            // Three ships: the local one belongs to PlayerShipPresenter and the other two to
            // RemoteShipPresenter, so two remote views are expected.
            var local = Ghost<ShipTag>(manager, new float3(0f, 0f, 0f));
            manager.AddComponent<GhostOwnerIsLocal>(local);
            Ghost<ShipTag>(manager, new float3(3f, 0f, 0f));
            Ghost<ShipTag>(manager, new float3(-3f, 1f, 0f));
            // The test arena's asteroid has no physics body: it is put in the awake physics world as the
            // client's nearby-physics system puts asteroids near the local ship.
            var rock = Ghost<AsteroidTag>(manager, new float3(2f, 2f, 0f), "asteroid.rock");
            manager.AddSharedComponent(rock, new Unity.Physics.PhysicsWorldIndex(0));
            var pickup = Ghost<ResourcePickupTag>(manager, new float3(1f, -1f, 0f));
            // Sets the pickup's visual definition ID and value; ghost instantiation alone leaves
            // the prefab's values.
            manager.SetComponentData(pickup, new ResourcePickup { VisualDefinitionId = "asteroid.rock", Value = 5 });
            // A kinetic shot of a remote ship (the test arena's ships carry no weapon: its definition is added here).
            var shot = ScriptableObject.CreateInstance<KineticFireEffectDefinition>();
            ArenaBuilder.Set(shot, "projectilePrefab", new GameObject("Bolt"));
            var cannon = ArenaBuilder.Set(ArenaBuilder.Definition<WeaponDefinition>("weapon.cannon"), "fireEffect", shot);
            ArenaBuilder.Set(arena.Catalog, "weapons", new[] { cannon });
            // A projectile built from bare components with no prefab; the presenter resolves its
            // weapon through the definition ID set below.
            var projectile = manager.CreateEntity(typeof(ProjectileTag), typeof(TeamId), typeof(GameplayDefinitionId), typeof(LocalTransform));
            manager.SetComponentData(projectile, new TeamId { Value = 2 });
            manager.SetComponentData(projectile, new GameplayDefinitionId { Value = "weapon.cannon" });
            manager.SetComponentData(projectile, LocalTransform.FromPosition(new float3(-1f, 3f, 0f)));
            using var scene = new PresentationScene(arena);
            client.Frames(3);

            // The local ship's presenter has made its view, read from a private field.
            Assert.NotNull(Field<GameObject>(scene.LocalShip.GetComponent<PlayerShipPresenter>(), "view"));
            Assert.Equal(2, Field<System.Collections.IDictionary>(scene.World.GetComponent<RemoteShipPresenter>(), "views").Count);
            // activeVisuals maps each shown entity to its scene object. Only one asteroid exists,
            // so Single both counts and fetches it.
            var asteroids = Field<Dictionary<Entity, GameObject>>(scene.World.GetComponent<AsteroidPresenter>(), "activeVisuals");
            Assert.Equal(new Vector2(2f, 2f), (Vector2)asteroids.Values.Single().transform.position);
            var pickups = Field<Dictionary<Entity, GameObject>>(scene.World.GetComponent<ResourcePickupPresenter>(), "activeVisuals");
            Assert.Equal(new Vector2(1f, -1f), (Vector2)pickups[pickup].transform.position);
            var projectiles = Field<Dictionary<Entity, GameObject>>(scene.World.GetComponent<ProjectilePresenter>(), "activeVisuals");
            Assert.Equal(new Vector2(-1f, 3f), (Vector2)projectiles[projectile].transform.position);
        }

        [Fact]
        public void HubShipFliesUnderTheMoveKeyStaysInsideTheEllipseAndIsTheHubCamerasTarget()
        {
            using var client = new Client();
            // A 6 by 4 flight ellipse and short warp phases of 0.05 s each, so the warp starts
            // within the test's waits.
            var hub = ScriptableObject.CreateInstance<ClientStartHubDefinition>();
            var radii = new Vector2(6f, 4f);
            ArenaBuilder.Set(hub, "flightRadii", radii);
            ArenaBuilder.Set(hub, "playerWarpAlignmentSeconds", 0.05f);
            ArenaBuilder.Set(hub, "playerWarpDepartureSeconds", 0.05f);
            var camera = CameraRig(null);
            var warp = camera.AddComponent<ClientWarpTransition>();
            var arenaTarget = new GameObject("ArenaTarget");
            // The flow controller gets the hub, camera follow, warp transition and arena target
            // before it wakes.
            var flow = Scene("SceneFlow", typeof(ClientSceneFlowController));
            var controller = flow.GetComponent<ClientSceneFlowController>();
            ArenaBuilder.Set(controller, "definition", hub);
            ArenaBuilder.Set(controller, "cameraFollow", camera.GetComponent<CameraFollow2D>());
            ArenaBuilder.Set(controller, "warpTransition", warp);
            ArenaBuilder.Set(controller, "arenaCameraTarget", arenaTarget.transform);
            var ship = Scene("HubShip", typeof(HubShipController));
            // The hub ship resolves its look from a freshly built catalog; no arena is baked into
            // a world here.
            ArenaBuilder.Set(ship.GetComponent<HubShipController>(), "catalog", ArenaBuilder.Build().Catalog);
            flow.SetActive(true);
            ship.SetActive(true);
            try
            {
                client.Frames(2);
                // The rest position, compared again after the return to the hub.
                var rest = ship.transform.position;

                // Asked back once its warp departure is over and the cover has started, the hub stays and the ship is back at rest.
                controller.RevealArena();
                // Waits at most 2 s for the warp transition to report running.
                Assert.True(client.FramesUntil(() => warp.IsRunning, TimeSpan.FromSeconds(2)));
                controller.ReturnToHub();
                // The return must unblock input within 3 s.
                Assert.True(client.FramesUntil(() => !controller.InputBlocked, TimeSpan.FromSeconds(3)));
                Assert.False(controller.ArenaActive);
                Assert.Equal(rest, ship.transform.position);
                Assert.Same(ship.transform, Field<CinemachineCamera>(camera.GetComponent<CameraFollow2D>(), "gameplayCamera").Follow);

                // Held right for five seconds, the ship flies into the return band and is held inside the ellipse.
                var right = UnityEngine.InputSystem.Keyboard.current[UnityEngine.InputSystem.Key.D];
                UnityEngine.InputSystem.InputSystem.Press(right);
                float farthest = 0f;
                for (int frame = 0; frame < 300; frame++)
                {
                    client.Frames(1);
                    var position = ship.transform.position;
                    // Position scaled by the radii, where 1 is the ellipse's edge: (6, 0) and (0,
                    // 4) both give 1, and (3, 2) gives about 0.71. The largest value over 300
                    // frames is kept.
                    farthest = Mathf.Max(farthest, new Vector2(position.x / radii.x, position.y / radii.y).magnitude);
                }
                UnityEngine.InputSystem.InputSystem.Release(right);
                // The ship got past ReturnBandStart as a fraction of the x radius; the message
                // shows its position.
                Assert.True(ship.transform.position.x > radii.x * hub.ReturnBandStart, ship.transform.position.ToString());
                Assert.True(farthest < 1f, farthest.ToString());
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(ship);
                UnityEngine.Object.DestroyImmediate(flow);
                UnityEngine.Object.DestroyImmediate(arenaTarget);
                DestroyRig(camera);
            }
        }

        [Fact]
        public void AsteroidViewsAreTheOnesAroundTheCameraThatTheBrainPutsAtTheArrivingShip()
        {
            using var client = new Client();
            var arena = ArenaBuilder.BakeInto(client.ClientWorld);
            var manager = client.ClientWorld.EntityManager;
            // The ship stands at (30, 20) after a 60-tick warp from the origin. One asteroid sits
            // beside it at (31, 21) and one near the warp start at (2, 2).
            var far = new float3(30f, 20f, 0f);
            var local = Ghost<ShipTag>(manager, far);
            manager.AddComponent<GhostOwnerIsLocal>(local);
            // The ship has arrived by a warp from the origin, as a spawned one does: its presenter snaps the camera rig
            // to the warp's start, and the rig follows the ship from there.
            manager.SetComponentData(local, new WarpEntryState { StartPosition = float2.zero, EndPosition = far.xy, DurationTicks = 60 });
            var near = Ghost<AsteroidTag>(manager, far + new float3(1f, 1f, 0f), "asteroid.rock");
            var atStart = Ghost<AsteroidTag>(manager, new float3(2f, 2f, 0f), "asteroid.rock");
            foreach (var rock in new[] { near, atStart })
                manager.AddSharedComponent(rock, new Unity.Physics.PhysicsWorldIndex(0));
            using var scene = new PresentationScene(arena);
            // 120 frames let the snap to the warp start pass and the rig catch up with the ship.
            client.Frames(120);

            // Over the ship, at the pan that the pointer gives.
            var pan = (Vector2)Field<CinemachineCamera>(scene.Camera.GetComponent<CameraFollow2D>(), "gameplayCamera").GetComponent<CinemachineFollow>().FollowOffset;
            // The main camera minus the follow offset's planar pan must be the ship's (30, 20) to
            // within 0.01.
            Assert.Equal(0f, ((Vector2)Camera.main.transform.position - pan - new Vector2(30f, 20f)).magnitude, 2);
            // Only the asteroid by the ship has a view; the one at the warp start, where the
            // camera began, has none once the camera has moved on.
            Assert.Equal(new[] { near }, Field<Dictionary<Entity, GameObject>>(scene.World.GetComponent<AsteroidPresenter>(), "activeVisuals").Keys);
        }

        /// <summary>
        /// GetType finds fields on the runtime type. A name it cannot find gives a null FieldInfo,
        /// and GetValue then throws.
        /// </summary>
        private static T Field<T>(object target, string name) => (T)target.GetType().GetField(name, Private).GetValue(target);

        /// <summary>
        /// The arena scene's presentation objects: the audio director, the local ship's presenter (the camera's
        /// target), the gameplay camera and the world presenters, with the references the scene gives them.
        /// </summary>
        private sealed class PresentationScene : IDisposable
        {
            /// <summary>
            /// Four roots; the camera rig's target is the LocalShip object's transform.
            /// </summary>
            public readonly GameObject Audio, LocalShip, Camera, World;

            public PresentationScene(Arena arena)
            {
                // Every object is built inactive, and all references are set before the roots are
                // activated together at the end. CameraRig activates the camera itself.
                Audio = Scene("AudioDirector", typeof(AudioDirector));
                ArenaBuilder.Set(Audio.GetComponent<AudioDirector>(), "configuration", ScriptableObject.CreateInstance<GameAudioDefinition>());
                LocalShip = Scene("LocalShip", typeof(PlayerShipPresenter));
                Camera = CameraRig(LocalShip.transform);
                var player = LocalShip.GetComponent<PlayerShipPresenter>();
                ArenaBuilder.Set(player, "catalog", arena.Catalog);
                ArenaBuilder.Set(player, "audioDirector", Audio.GetComponent<AudioDirector>());
                ArenaBuilder.Set(player, "cameraFollow", Camera.GetComponent<CameraFollow2D>());
                World = Scene("WorldPresentation", typeof(RemoteShipPresenter), typeof(AsteroidPresenter), typeof(ResourcePickupPresenter),
                    typeof(ProjectilePresenter));
                var teams = ScriptableObject.CreateInstance<TeamPresentationDefinition>();
                ArenaBuilder.Set(teams, "teams", new[] { new TeamPresentationEntry(new Color(0f, 0.4f, 1f, 1f)), new TeamPresentationEntry(new Color(1f, 0.2f, 0f, 1f)) });
                ArenaBuilder.Set(World.GetComponent<ProjectilePresenter>(), "catalog", arena.Catalog);
                ArenaBuilder.Set(World.GetComponent<ProjectilePresenter>(), "teamPresentation", teams);
                ArenaBuilder.Set(World.GetComponent<RemoteShipPresenter>(), "catalog", arena.Catalog);
                ArenaBuilder.Set(World.GetComponent<RemoteShipPresenter>(), "audioDirector", Audio.GetComponent<AudioDirector>());
                ArenaBuilder.Set(World.GetComponent<AsteroidPresenter>(), "catalog", arena.Catalog);
                ArenaBuilder.Set(World.GetComponent<ResourcePickupPresenter>(), "catalog", arena.Catalog);
                ArenaBuilder.Set(World.GetComponent<ResourcePickupPresenter>(), "audioDirector", Audio.GetComponent<AudioDirector>());
                foreach (var root in new[] { Audio, LocalShip, World })
                    root.SetActive(true);
            }

            /// <summary>
            /// Destroys the world presenters first, then the camera and its rig, then the ship and
            /// audio objects they refer to.
            /// </summary>
            public void Dispose()
            {
                UnityEngine.Object.DestroyImmediate(World);
                DestroyRig(Camera);
                UnityEngine.Object.DestroyImmediate(LocalShip);
                UnityEngine.Object.DestroyImmediate(Audio);
            }
        }

        /// <summary>Records the client world for a few frames (about 0.2 s of real time) into the replay folder.</summary>
        private static void Record(Client client)
        {
            // Only the recorder is destroyed here; the file at ActiveReplayPath stays for a replay
            // player to load.
            var recorderObject = new GameObject("ReplayRecorder");
            var recorder = recorderObject.AddComponent<PresentationReplayRecorder>();
            try
            {
                Assert.True(recorder.TryStartRecording());
                // Frames run in real time for 0.2 s, so the number of recorded frames depends on
                // machine speed.
                client.FramesUntil(() => false, TimeSpan.FromSeconds(0.2));
                recorder.StopRecording();
                Assert.True(File.Exists(recorder.ActiveReplayPath));
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(recorderObject);
            }
        }

        /// <summary>
        /// A replicated entity as a ghost arrives: an instance of the baked prefab that carries the tag, with the
        /// pose and (where the server sets it at spawn) the definition ID it replicates.
        /// </summary>
        private static Entity Ghost<TTag>(EntityManager manager, float3 position, string definitionId = null) where TTag : unmanaged, IComponentData
        {
            // IncludePrefab is needed because queries skip Prefab entities by default. Prefabs
            // that also carry DefenseDroneTag are left out.
            using var prefabs = manager.CreateEntityQuery(new EntityQueryDesc
            {
                All = new[] { ComponentType.ReadOnly<TTag>(), ComponentType.ReadOnly<Prefab>() },
                None = new[] { ComponentType.ReadOnly<DefenseDroneTag>() },
                Options = EntityQueryOptions.IncludePrefab,
            });
            // found[0] throws if no prefab matches; if several match, the first in the array is
            // used.
            using var found = prefabs.ToEntityArray(Unity.Collections.Allocator.Temp);
            // Instantiating a prefab entity gives a copy without the Prefab tag, so systems and
            // queries treat it as a live entity.
            var entity = manager.Instantiate(found[0]);
            manager.SetComponentData(entity, LocalTransform.FromPosition(position));
            // With no ID given, the instance keeps the prefab's definition ID.
            if (definitionId != null)
                manager.SetComponentData(entity, new GameplayDefinitionId { Value = definitionId });
            return entity;
        }

        /// <summary>
        /// The gameplay camera as the scene holds it: the camera with its Cinemachine brain and follow controller, and the
        /// Cinemachine rig beside it (not under the camera, which the brain moves to the rig).
        /// </summary>
        private static GameObject CameraRig(Transform target)
        {
            // Built inactive. The tag lets Camera.main return this camera, which the camera tests
            // compare against.
            var camera = Scene("GameplayCamera", typeof(Camera), typeof(CinemachineBrain), typeof(CameraFollow2D));
            camera.tag = "MainCamera";
            // The virtual camera is a separate root object, so DestroyRig destroys it on its own.
            var virtualCamera = new GameObject("GameplayVirtualCamera");
            var follow = camera.GetComponent<CameraFollow2D>();
            ArenaBuilder.Set(follow, "gameplayCamera", virtualCamera.AddComponent<CinemachineCamera>());
            ArenaBuilder.Set(follow, "positionControl", virtualCamera.AddComponent<CinemachineFollow>());
            ArenaBuilder.Set(follow, "shakeExtension", virtualCamera.AddComponent<CinemachineCameraShakeExtension>());
            // Tests without a ship pass null.
            ArenaBuilder.Set(follow, "target", target);
            // Activated only after every field is set.
            camera.SetActive(true);
            return camera;
        }

        /// <summary>Destroys the gameplay camera and the Cinemachine rig beside it.</summary>
        private static void DestroyRig(GameObject camera)
        {
            // The rig is reached through the follow controller's field, so this must run before
            // the camera object is destroyed.
            UnityEngine.Object.DestroyImmediate(Field<CinemachineCamera>(camera.GetComponent<CameraFollow2D>(), "gameplayCamera").gameObject);
            UnityEngine.Object.DestroyImmediate(camera);
        }

        /// <summary>An inactive scene object with the components, for the test to set their fields before it wakes.</summary>
        private static GameObject Scene(string name, params Type[] components)
        {
            var gameObject = new GameObject(name);
            gameObject.SetActive(false);
            foreach (var type in components)
                typeof(GameObject).GetMethod(nameof(GameObject.AddComponent), Type.EmptyTypes).MakeGenericMethod(type).Invoke(gameObject, null);
            return gameObject;
        }

        /// <summary>
        /// One clip named like the cue, so the audio test can tell from the sources' clip names
        /// which cues hold voices.
        /// </summary>
        private static AudioCueDefinition Cue(string id, int priority)
        {
            var cue = ScriptableObject.CreateInstance<AudioCueDefinition>();
            cue.name = id;
            ArenaBuilder.Set(cue, "oneShotClips", new[] { new AudioClip { name = id } });
            ArenaBuilder.Set(cue, "priority", priority);
            // Two of the same cue may play at once, so the second engine call is admitted.
            ArenaBuilder.Set(cue, "maxConcurrent", 2);
            ArenaBuilder.Set(cue, "overflowPolicy", AudioCueOverflowPolicy.ReplaceLowerPriority);
            return cue;
        }

        private static int FreePort()
        {
            // Port 0 asks the system for any free loopback port. The probe is stopped so the HTTP
            // listener can bind the port it reported.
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
                // Without a status URL, no configuration file is written.
                if (statusUrl != null)
                {
                    // The configuration refers to this file by its relative path.
                    File.WriteAllText(Path.Combine(Folder, "ca.pem"), "-----BEGIN CERTIFICATE-----\nAA==\n-----END CERTIFICATE-----\n");
                    File.WriteAllText(Path.Combine(Folder, "client-config.json"),
                        "{\"schemaVersion\":1,\"displayName\":\"Test Arena\",\"endpoint\":\"127.0.0.1:7979\",\"serverName\":\"arena.test\"," +
                        "\"statusUrl\":\"" + statusUrl + "\",\"clientVersion\":\"" + Application.version + "\",\"caCertificatePath\":\"ca.pem\"}");
                }
                // English is added on every construction; Dispose clears the list so it does not
                // grow from test to test.
                LocalizationSettings.AvailableLocales.AddLocale(English);
                LocalizationSettings.ProjectLocale = English;
                host = UnityPlayer.Host.Start(new UnityPlayer.HostOptions { Root = Folder });
                // Three frames let the host's scene start before a test reads it.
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
                    // The condition is checked after each frame. The 10 ms sleep lets real time
                    // pass, so a 0.2 s limit covers at most about 20 frames.
                    if (condition())
                        return true;
                    Thread.Sleep(10);
                }
                // Reached only on timeout; tests that wait on purpose ignore the result.
                return false;
            }

            public void Dispose()
            {
                // Resets the static localization state, selected locale included, so the next
                // client starts with none; the folder is then deleted recursively.
                host.Shutdown();
                LocalizationSettings.SelectedLocale = null;
                LocalizationSettings.ProjectLocale = null;
                LocalizationSettings.AvailableLocales.Locales.Clear();
                Directory.Delete(Folder, true);
            }
        }
    }
}
