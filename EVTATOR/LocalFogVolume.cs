/*
 * Drives a two-part fog volume made of a back mesh sorted behind the ships and a front mesh sorted
 * in front of them, both fed from one profile through a shared MaterialPropertyBlock. OnEnable and
 * OnValidate only raise a dirty flag. Update reapplies settings when that flag is set, when a
 * different profile is assigned, or when the profile's Revision changes, so unchanged frames cost
 * one comparison. When the profile has no noise or a renderer is missing, both renderers are
 * hidden instead. OnDisable hides them and clears their property blocks.
 */
using UnityEngine;

namespace EVTATOR
{
    [ExecuteAlways]
    [DisallowMultipleComponent]
    public sealed class LocalFogVolume : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("Общие художественные настройки объёма.")]
        private ArenaHazeProfile profile;

        [SerializeField]
        [Tooltip("Renderer части за игровой плоскостью, до кораблей по sorting order.")]
        private MeshRenderer back;

        [SerializeField]
        [Tooltip("Renderer части перед игровой плоскостью, после кораблей по sorting order.")]
        private MeshRenderer front;

        [SerializeField]
        [Tooltip("Мировая координата Z игровой плоскости. Все закрываемые спрайты должны лежать на ней.")]
        private float gameplayPlaneZ;

        [SerializeField]
        [Tooltip("Sorting order задней половины внутри Default layer, выше фона и ниже корпусов.")]
        private int backOrder = 1;

        [SerializeField]
        [Tooltip("Sorting order передней половины внутри Default layer, выше корпусов и турелей.")]
        private int frontOrder = 40;

        private MaterialPropertyBlock block;
        private ArenaHazeProfile appliedProfile;
        /// <summary>
        /// Starts at -1, meaning no revision has been applied yet, and stays -1 while no profile is
        /// assigned.
        /// </summary>
        private int appliedRevision = -1;
        private bool dirty = true;

        /// <summary>
        /// True only while the component is active, a noise-capable profile is set and both
        /// renderers are enabled; those enabled flags are the ones SetVisible toggles.
        /// </summary>
        public bool IsRendering => isActiveAndEnabled
            && profile
            && profile.HasNoise
            && back
            && front
            && back.enabled
            && front.enabled;

        private void OnEnable()
        {
            dirty = true;
        }

        private void OnValidate()
        {
            dirty = true;
        }

        private void Update()
        {
            // Early-out when nothing changed. A missing profile counts as unchanged as long as it
            // was also missing when last applied.
            if (!dirty && appliedProfile == profile && (!profile || appliedRevision == profile.Revision))
                return;

            // The profile and revision are recorded on the hidden path too, so the early-out above
            // holds until the profile, its revision or the dirty flag changes.
            if (!profile || !profile.HasNoise || !back || !front)
            {
                SetVisible(false);
                appliedProfile = profile;
                appliedRevision = profile ? profile.Revision : -1;
                dirty = false;
                return;
            }

            SetVisible(true);
            // Created once and reused. The same block goes to both renderers, with _Segment
            // rewritten before each SetPropertyBlock call: 0 for the back half, 1 for the front.
            // Each value must be set before its own call.
            block ??= new MaterialPropertyBlock();
            profile.Apply(block);
            block.SetFloat("_GameplayPlaneZ", gameplayPlaneZ);

            block.SetFloat("_Segment", 0f);
            back.SetPropertyBlock(block);
            back.sortingOrder = backOrder;

            block.SetFloat("_Segment", 1f);
            front.SetPropertyBlock(block);
            front.sortingOrder = frontOrder;

            appliedProfile = profile;
            appliedRevision = profile.Revision;
            dirty = false;
        }

        private void OnDisable()
        {
            // Passing null drops the per-renderer overrides. OnEnable raises the dirty flag, so
            // the next Update writes them again.
            SetVisible(false);
            if (back) back.SetPropertyBlock(null);
            if (front) front.SetPropertyBlock(null);
        }

        private void SetVisible(bool visible)
        {
            if (back) back.enabled = visible;
            if (front) front.enabled = visible;
        }
    }
}
