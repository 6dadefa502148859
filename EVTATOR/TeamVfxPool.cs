/*
 * Pools team-coloured VFX instances, keyed by prefab and team. Acquire instantiates an instance
 * only when no pooled one exists for that key, and sets it up once: it applies the palette,
 * connects light pulses to the shared WeaponVfxLightPool, registers mirrored lights and installs a
 * return callback. SpawnWorld and SpawnLocal place an acquired instance, activate it, start its
 * lights and count it as active. When the instance finishes, its callback runs Release, which
 * stops the lights, deactivates it, reparents it under the pool root and pushes it back onto its
 * key's stack. Dispose destroys everything the pool created.
 */
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace EVTATOR
{
    public sealed class TeamVfxPool
    {
        /// <summary>
        /// Holds one stack of inactive, ready-to-reuse instances per prefab and team pair. Because
        /// the team is part of the key, a reused instance already carries that team's colours.
        /// </summary>
        private readonly Dictionary<TeamVfxPoolKey, Stack<GameObject>> available = new Dictionary<TeamVfxPoolKey, Stack<GameObject>>();
        /// <summary>
        /// Records every instance ever created, whether it is pooled or active, so Dispose can
        /// destroy instances that are currently parented outside the pool root.
        /// </summary>
        private readonly HashSet<GameObject> instances = new HashSet<GameObject>();
        private readonly Transform poolRoot;
        private readonly WeaponVfxLightPool lightPool;
        /// <summary>
        /// Stores the light pulse components found once at creation for each instance, so spawning
        /// and releasing do not search the hierarchy again.
        /// </summary>
        private readonly Dictionary<GameObject, WeaponVfxLightPulse[]> lightPulses = new Dictionary<GameObject, WeaponVfxLightPulse[]>();
        /// <summary>
        /// Stores the handles WeaponVfxLightPool returned for each instance's mirrored lights. This
        /// map is filled together with lightPulses in Acquire.
        /// </summary>
        private readonly Dictionary<GameObject, int[]> mirroredLightHandles = new Dictionary<GameObject, int[]>();
        /// <summary>
        /// Incremented on every successful spawn and decremented only when a released instance is
        /// still active, never dropping below zero.
        /// </summary>
        public int ActiveCount { get; private set; }

        /// <summary>
        /// Creates the pool root under the owner, keeping its local transform, and adds the light
        /// pool component to that same object.
        /// </summary>
        public TeamVfxPool(Transform owner)
        {
            GameObject poolObject = new GameObject("Team VFX Pool");
            poolRoot = poolObject.transform;
            poolRoot.SetParent(owner, false);
            lightPool = poolObject.AddComponent<WeaponVfxLightPool>();
            ClientSceneFlowController.AttachArenaVisual(poolObject);
        }

        public GameObject SpawnWorld(GameObject prefab, TeamId team, TeamVisualPalette palette, float3 position, quaternion rotation)
        {
            GameObject visual = Acquire(prefab, team, palette);
            if (visual == null)
            {
                return null;
            }

            Transform visualTransform = visual.transform;
            // The instance is moved under the pool root before the pose is applied, so the world
            // pose is not affected by where it was parented before.
            visualTransform.SetParent(poolRoot, false);
            PresentationTransform.ApplyWorldPosePreservingDepth(visualTransform, position, rotation);
            visual.SetActive(true);
            // Lights start only after SetActive(true), so the pulse and light components are
            // enabled at the moment they are played.
            PlayLights(visual);
            ActiveCount++;
            return visual;
        }

	    public GameObject SpawnLocal(GameObject prefab, TeamId team, TeamVisualPalette palette, Transform parent)
	    {
            // A null parent returns before anything is acquired, so no instance is created or
            // taken from the pool.
            if (parent == null)
            {
                return null;
            }
            GameObject visual = Acquire(prefab, team, palette);
	        if (visual == null)
	        {
	            return null;
	        }
	        Transform visualTransform = visual.transform;
	        visualTransform.SetParent(parent, false);
	        PresentationTransform.SetLocalXyPreservingDepth(visualTransform, Vector2.zero);
	        visualTransform.localRotation = Quaternion.identity;
	        visual.SetActive(true);
	        PlayLights(visual);
	        ActiveCount++;
	        return visual;
	    }

        /// <summary>
        /// Destroying the pool root also removes its children and the light pool component on it.
        /// </summary>
        public void Dispose()
        {
            // Instances attached to other parents by SpawnLocal are not under the root, so each
            // one is destroyed explicitly. Entries that are already destroyed compare equal to
            // null and are skipped.
            foreach (GameObject instance in instances)
            {
                if (instance != null)
                {
                    UnityEngine.Object.Destroy(instance);
                }
            }

            instances.Clear();
            available.Clear();
            lightPulses.Clear();
            mirroredLightHandles.Clear();
            ActiveCount = 0;
            if (poolRoot != null)
            {
                UnityEngine.Object.Destroy(poolRoot.gameObject);
            }
        }

        /// <summary>
        /// Returns an inactive instance, or null for a null prefab. The palette is used only when a
        /// new instance is created, because pooled instances were coloured when they were first
        /// built.
        /// </summary>
        private GameObject Acquire(GameObject prefab, TeamId team, TeamVisualPalette palette)
        {
            if (prefab == null)
            {
                return null;
            }

            TeamVfxPoolKey key = new TeamVfxPoolKey(prefab, team);
            // A key that has a stack but no free instances falls through and creates a new
            // instance.
            if (available.TryGetValue(key, out Stack<GameObject> pool) &&
                pool.Count > 0)
            {
                return pool.Pop();
            }

            // The instance is deactivated right after creation so it stays hidden until a spawn
            // method positions and activates it.
            GameObject visual = UnityEngine.Object.Instantiate(prefab, poolRoot, false);
            visual.SetActive(false);
            TeamVfxBinding.Configure(visual, palette);
            WeaponVfxLightPulse[] pulses =
                visual.GetComponentsInChildren<WeaponVfxLightPulse>(true);
            for (int i = 0; i < pulses.Length; i++)
            {
                pulses[i].Configure(lightPool);
            }

            lightPulses.Add(visual, pulses);
            mirroredLightHandles.Add(visual, RegisterMirroredLights(visual));
            PresentationVfxLifetime lifetime =
                visual.GetComponent<PresentationVfxLifetime>();
            if (lifetime != null)
            {
                // The closure captures this key and instance, so whichever component ends the
                // effect sends it back to the right stack. The fallback component is added only
                // when the prefab has no PresentationVfxLifetime.
                lifetime.ConfigurePoolReturn(() => Release(key, visual));
            }
            else
            {
                TeamVfxPoolReturn release = visual.AddComponent<TeamVfxPoolReturn>();
                release.Configure(() => Release(key, visual));
            }

            instances.Add(visual);
            return visual;
        }

        /// <summary>
        /// An instance that has already been destroyed is ignored and never pushed back onto a
        /// stack.
        /// </summary>
        private void Release(TeamVfxPoolKey key, GameObject visual)
        {
            if (visual == null)
            {
                return;
            }

            // Only an instance that is still active counts toward ActiveCount, so releasing one
            // that is already inactive does not reduce the count a second time.
            if (visual.activeSelf)
            {
                ActiveCount = Mathf.Max(0, ActiveCount - 1);
            }

            StopLights(visual);
            visual.SetActive(false);
            visual.transform.SetParent(poolRoot, false);
            if (!available.TryGetValue(key, out Stack<GameObject> pool))
            {
                pool = new Stack<GameObject>();
                available.Add(key, pool);
            }

            pool.Push(visual);
        }

        /// <summary>
        /// Plays the cached pulses and then the mirrored light handles. An instance that is missing
        /// from lightPulses has no handles either, because both maps are filled together.
        /// </summary>
        private void PlayLights(GameObject visual)
        {
            if (!lightPulses.TryGetValue(visual, out WeaponVfxLightPulse[] pulses))
            {
                return;
            }

            for (int i = 0; i < pulses.Length; i++)
            {
                pulses[i].PlayPooled();
            }
            if (!mirroredLightHandles.TryGetValue(visual, out int[] handles))
            {
                return;
            }
            for (int i = 0; i < handles.Length; i++)
            {
                lightPool.PlayMirrored(handles[i]);
            }
        }

        private void StopLights(GameObject visual)
        {
            if (!lightPulses.TryGetValue(visual, out WeaponVfxLightPulse[] pulses))
            {
                return;
            }

            for (int i = 0; i < pulses.Length; i++)
            {
                pulses[i].StopPooled();
            }
            if (!mirroredLightHandles.TryGetValue(visual, out int[] handles))
            {
                return;
            }
            for (int i = 0; i < handles.Length; i++)
            {
                lightPool.Stop(handles[i]);
            }
        }

        /// <summary>
        /// Counts the qualifying lights first so the handle array is allocated at its exact size,
        /// then fills it in the same order. For example, three lights where one is disabled and one
        /// has its own pulse produce a single handle. The true argument includes lights on inactive
        /// children.
        /// </summary>
        private int[] RegisterMirroredLights(GameObject visual)
        {
            Light2D[] lights =
                visual.GetComponentsInChildren<Light2D>(true);
            int count = 0;
            for (int i = 0; i < lights.Length; i++)
            {
                if (RequiresMirroredLight(lights[i]))
                {
                    count++;
                }
            }

            int[] handles = new int[count];
            int write = 0;
            for (int i = 0; i < lights.Length; i++)
            {
                Light2D light = lights[i];
                if (RequiresMirroredLight(light))
                {
                    handles[write++] = lightPool.RegisterMirrored(light);
                }
            }

            return handles;
        }

        /// <summary>
        /// A light is mirrored only if its component is enabled, its own GameObject is active and
        /// it has no WeaponVfxLightPulse on the same object. Lights that have a pulse are driven
        /// through the pulse instead.
        /// </summary>
        private static bool RequiresMirroredLight(Light2D light)
        {
            return light.enabled &&
                   light.gameObject.activeSelf &&
                   light.GetComponent<WeaponVfxLightPulse>() == null;
        }
    }
}
