/*
 * Pushes the settings of a shared haze profile, plus the transform of an optional exclusion
 * volume, into a per-renderer property block on one quad. Update compares the profile reference,
 * the profile's Revision counter, whether the exclusion volume is rendering and that volume's
 * world-to-local matrix against copies cached at the last apply. It rebuilds the block only when
 * one of these differs or the dirty flag is set. OnEnable and OnValidate set that flag. The quad
 * is shown only while the profile has a noise texture, and OnDisable hides it and strips its
 * block.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace EVTATOR
{
    /// <summary>
    /// Approximates volume fog with one clipped sheet shared by every object inside the
    /// transparent Default layer.
    /// </summary>
    [ExecuteAlways]
    [DisallowMultipleComponent]
    public sealed class ArenaHaze : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("Художественные параметры общей дымки; общий asset влияет на все использующие его области.")]
        private ArenaHazeProfile profile;

        [SerializeField]
        [Tooltip("Quad с материалом Arena Haze; размер области задаётся authored Transform Scale XY.")]
        private MeshRenderer surface;

        [SerializeField]
        [Tooltip("Sorting order внутри Default layer; выше кораблей, ниже передней половины центрального облака.")]
        private int sortingOrder = 39;

        [SerializeField]
        [Tooltip("Необязательное центральное облако: дымка плавно ослабляется внутри его эллипсоида. " +
                 "Отключённое облако не вырезает дымку.")]
        private LocalFogVolume exclusionVolume;

        /// <summary>
        /// Created on first use and reused; every apply overwrites all of its properties.
        /// </summary>
        private MaterialPropertyBlock block;
        /// <summary>
        /// Snapshot of what was last written to the renderer; Update returns early while all of it
        /// still matches the current state.
        /// </summary>
        private ArenaHazeProfile appliedProfile;
        private int appliedRevision = -1;
        private Matrix4x4 appliedExclusionMatrix;
        private bool appliedExclusionEnabled;
        private bool dirty = true;

        private void OnEnable() => dirty = true;

        private void OnValidate() => dirty = true;

        private void Update()
        {
            bool exclusionEnabled = exclusionVolume != null && exclusionVolume.IsRendering;
            // A disabled volume sends the identity matrix, so the cached matrix stays constant
            // while disabled and does not trigger reapplies.
            Matrix4x4 exclusionMatrix = exclusionEnabled
                ? exclusionVolume.transform.worldToLocalMatrix
                : Matrix4x4.identity;
            if (!dirty && appliedProfile == profile &&
                (profile == null || appliedRevision == profile.Revision) &&
                appliedExclusionEnabled == exclusionEnabled &&
                appliedExclusionMatrix == exclusionMatrix)
                return;

            bool noise = profile != null && profile.HasNoise && surface != null;
            // With a null profile, no noise texture or no surface, the quad is only switched off
            // and no block is written; the cache below is still updated, so this state is not
            // re-evaluated every frame.
            if (surface != null) surface.enabled = noise;
            if (noise)
            {
                block ??= new MaterialPropertyBlock();
                profile.Apply(block);
                block.SetMatrix("_ExclusionWorldToLocal", exclusionMatrix);
                block.SetFloat("_ExclusionEnabled", exclusionEnabled ? 1f : 0f);
                surface.SetPropertyBlock(block);
                // Sorting order is reapplied on every rebuild, so inspector edits reach the
                // renderer through OnValidate.
                surface.sortingOrder = sortingOrder;
            }
            appliedProfile = profile;
            appliedRevision = profile != null ? profile.Revision : -1;
            appliedExclusionEnabled = exclusionEnabled;
            appliedExclusionMatrix = exclusionMatrix;
            dirty = false;
        }

        private void OnDisable()
        {
            // Clearing the block as well as disabling the renderer means a later enable starts
            // from the material's own values until Update reapplies.
            if (surface == null) return;
            surface.enabled = false;
            surface.SetPropertyBlock(null);
        }

    }
}
