/*
 * Provides the playback-side helpers for presentation replays. PresentationReplaySampling blends
 * two recorded frames into poses for a requested time, pairing actors and lasers by id and leaving
 * out ids found in only one frame. PresentationReplayTimelineSynchronizer chooses each update
 * between the replay clock and a timeline position moved while paused.
 * PresentationReplayViewFactory creates GameObjects from the balance catalog for recorded actors,
 * VFX events and lasers and applies team palettes, and PresentationReplayVisibility decides which
 * non-ship actors are close enough to the viewport to get a view.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

namespace EVTATOR
{
    public static class PresentationReplaySampling
    {
        public const float MinimumPlaybackSpeed = 0.25f;
        public const float MaximumPlaybackSpeed = 2.00f;

        /// <summary>
        /// Keeps playback speed within 0.25x to 2x; for example 3 becomes 2 and 0.1 becomes 0.25.
        /// </summary>
        public static float ClampPlaybackSpeed(float value)
        {
            return Mathf.Clamp(value, MinimumPlaybackSpeed, MaximumPlaybackSpeed);
        }

        /// <summary>
        /// A null frame yields an empty list; an empty or reversed interval, or a time at or past
        /// the later frame, yields a copy of the later frame; a time at or before the earlier frame
        /// yields a copy of it. Otherwise alpha is the fraction of the interval passed: frames at
        /// 1.0 s and 1.1 s sampled at 1.025 s give alpha 0.25.
        /// </summary>
        public static List<PresentationReplayActorSample> Interpolate(
            PresentationReplayFrame before,
            PresentationReplayFrame after,
            double timeSeconds)
        {
            if (before == null || after == null)
                return new List<PresentationReplayActorSample>();
            // The interval check runs first, so the division below always has a positive
            // denominator.
            if (after.TimeSeconds <= before.TimeSeconds || timeSeconds >= after.TimeSeconds)
                return new List<PresentationReplayActorSample>(after.Samples);
            if (timeSeconds <= before.TimeSeconds)
                return new List<PresentationReplayActorSample>(before.Samples);

            float alpha = (float)((timeSeconds - before.TimeSeconds)
                / Math.Max(double.Epsilon, after.TimeSeconds - before.TimeSeconds));
            // Samples of the later frame are indexed by ActorId; if an id appears twice, the last
            // sample wins.
            Dictionary<int, PresentationReplayActorSample> afterLookup =
                new Dictionary<int, PresentationReplayActorSample>(after.Samples.Count);
            for (int index = 0; index < after.Samples.Count; ++index)
            {
                PresentationReplayActorSample sample = after.Samples[index];
                afterLookup[sample.ActorId] = sample;
            }

            List<PresentationReplayActorSample> result =
                new List<PresentationReplayActorSample>(before.Samples.Count);
            for (int index = 0; index < before.Samples.Count; ++index)
            {
                PresentationReplayActorSample left = before.Samples[index];
                // Actors present in only one frame are left out: one that first appears in the
                // later frame shows only once the time reaches that frame, and one missing from it
                // vanishes as soon as the time passes the earlier frame.
                if (!afterLookup.TryGetValue(left.ActorId, out PresentationReplayActorSample right))
                    continue;
                // The early returns keep alpha strictly between 0 and 1 here, so the unclamped
                // blends stay between the two recorded values.
                result.Add(new PresentationReplayActorSample(
                    left.ActorId,
                    Vector3.LerpUnclamped(left.Position, right.Position, alpha),
                    Quaternion.SlerpUnclamped(left.Rotation, right.Rotation, alpha),
                    math.lerp(left.LinearThrust, right.LinearThrust, alpha),
                    Mathf.LerpUnclamped(left.AngularThrust, right.AngularThrust, alpha)));
            }
            return result;
        }

        /// <summary>
        /// Takes a normalized t, clamped to 0..1, rather than a time. Start and end points are
        /// blended, while IsFiring and HasContact always come from the later list, so they switch
        /// at the start of the interval; lasers missing from either list are left out.
        /// </summary>
        public static List<PresentationReplayLaserSample> InterpolateLasers(
            IReadOnlyList<PresentationReplayLaserSample> before,
            IReadOnlyList<PresentationReplayLaserSample> after,
            float t)
        {
            if (before == null || after == null)
                return new List<PresentationReplayLaserSample>();
            t = Mathf.Clamp01(t);
            Dictionary<int, PresentationReplayLaserSample> afterById =
                new Dictionary<int, PresentationReplayLaserSample>(after.Count);
            for (int index = 0; index < after.Count; ++index)
            {
                PresentationReplayLaserSample sample = after[index];
                afterById[sample.LaserId] = sample;
            }
            List<PresentationReplayLaserSample> result =
                new List<PresentationReplayLaserSample>(before.Count);
            for (int index = 0; index < before.Count; ++index)
            {
                PresentationReplayLaserSample owner = before[index];
                if (!afterById.TryGetValue(owner.LaserId, out PresentationReplayLaserSample next))
                    continue;
                result.Add(new PresentationReplayLaserSample(
                    owner.LaserId,
                    Vector3.LerpUnclamped(owner.Start, next.Start, t),
                    Vector3.LerpUnclamped(owner.End, next.End, t),
                    next.IsFiring,
                    next.HasContact));
            }
            return result;
        }
    }

    /// <summary>
    /// Keeps the value produced by the last Resolve so a timeline position that differs from it can
    /// be recognized as a user edit.
    /// </summary>
    internal sealed class PresentationReplayTimelineSynchronizer
    {
        private const double TimeToleranceSeconds = 0.0001d;
        private bool hasAppliedTimelineTime;
        private double lastAppliedTimelineTime;

        /// <summary>
        /// Returns true when a timeline edit was taken: only after a first Resolve, only while
        /// paused, and only when the timeline differs by more than 0.0001 s from the last result.
        /// If the last result was 5.0 and a paused timeline reports 7.0, the result is 7.0 clamped
        /// to the duration; while playing, the replay time always wins. The required timeline
        /// duration is the replay duration, floored at zero.
        /// </summary>
        public bool Resolve(
            double replayTimeSeconds,
            bool replayIsPaused,
            double timelineTimeSeconds,
            double replayDurationSeconds,
            out double synchronizedTimeSeconds,
            out double requiredTimelineDurationSeconds)
        {
            requiredTimelineDurationSeconds = Math.Max(0d, replayDurationSeconds);
            double clampedReplayTime = ClampTime(replayTimeSeconds, requiredTimelineDurationSeconds);
            bool acceptedTimelineEdit = hasAppliedTimelineTime
                && replayIsPaused
                && Math.Abs(timelineTimeSeconds - lastAppliedTimelineTime) > TimeToleranceSeconds;
            synchronizedTimeSeconds = acceptedTimelineEdit
                ? ClampTime(timelineTimeSeconds, requiredTimelineDurationSeconds)
                : clampedReplayTime;
            // The next call compares the timeline against this value, so the timeline being moved
            // to the value just produced does not count as an edit.
            lastAppliedTimelineTime = synchronizedTimeSeconds;
            hasAppliedTimelineTime = true;
            return acceptedTimelineEdit;
        }

        /// <summary>
        /// After Reset the next Resolve always takes the replay time, since there is no earlier
        /// result to compare with.
        /// </summary>
        public void Reset()
        {
            hasAppliedTimelineTime = false;
            lastAppliedTimelineTime = 0d;
        }

        private static double ClampTime(double timeSeconds, double durationSeconds)
        {
            return Math.Clamp(timeSeconds, 0d, durationSeconds);
        }
    }

    /// <summary>
    /// The catalog is used without a null check in every method; a null teamPresentation only makes
    /// team tinting skip and laser creation return null. One MaterialPropertyBlock is reused for
    /// every emission and surface call.
    /// </summary>
    public sealed class PresentationReplayViewFactory
    {
        private readonly GameBalanceCatalog catalog;
        private readonly TeamPresentationDefinition teamPresentation;
        private readonly MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();

        public PresentationReplayViewFactory(
            GameBalanceCatalog catalog,
            TeamPresentationDefinition teamPresentation)
        {
            this.catalog = catalog;
            this.teamPresentation = teamPresentation;
        }

        /// <summary>
        /// Returns null when no prefab resolves for the actor's kind and definition id. Ships get
        /// replay preparation and an engine feedback view, asteroids start at their minimum
        /// emission pulse, and team surface materials go only to ships and defense drones, while
        /// every view gets team VFX colors.
        /// </summary>
        public GameObject Create(in PresentationReplayActorDefinition actor)
        {
            GameObject prefab = ResolvePrefab(actor);
            if (prefab == null)
                return null;
            GameObject view = UnityEngine.Object.Instantiate(prefab);
            view.name = $"Replay {actor.Kind} {actor.ActorId} ({actor.DefinitionId})";
            if (actor.Kind == PresentationReplayActorKind.Ship)
            {
                ShipPresentationView.PrepareReplay(view);
                view.AddComponent<ShipEngineFeedbackView>().Initialize(
                    null,
                    AudioPlaybackHandle.Invalid,
                    catalog.MovementTuning);
            }
            if (actor.Kind == PresentationReplayActorKind.Asteroid
                && catalog.TryGetAsteroid(actor.DefinitionId, out AsteroidDefinition asteroid))
            {
                AsteroidPresentation.ApplyEmission(
                    view,
                    asteroid.EmissionPulseMinimum,
                    propertyBlock);
            }
            ApplyTeam(
                view,
                actor.TeamId,
                actor.Kind == PresentationReplayActorKind.Ship
                || actor.Kind == PresentationReplayActorKind.DefenseDrone);
            return view;
        }

        /// <summary>
        /// Muzzle and hit events both read prefabs from the weapon's fire effect and asteroid
        /// destruction from the asteroid definition; an unknown kind, missing catalog entry or
        /// missing prefab returns null. The pose keeps the instance's own Z depth, and team colors
        /// are applied without surface materials.
        /// </summary>
        public GameObject ResolveVfx(in PresentationReplayVfxEvent replayEvent)
        {
            GameObject prefab = null;
            switch (replayEvent.Kind)
            {
                case PresentationReplayVfxKind.Muzzle:
                    if (catalog.TryGetWeapon(replayEvent.DefinitionId, out WeaponDefinition muzzleWeapon)
                        && muzzleWeapon.FireEffect != null)
                    {
                        prefab = muzzleWeapon.FireEffect.MuzzleVfxPrefab;
                    }
                    break;
                case PresentationReplayVfxKind.Hit:
                    if (catalog.TryGetWeapon(replayEvent.DefinitionId, out WeaponDefinition hitWeapon)
                        && hitWeapon.FireEffect != null)
                    {
                        prefab = hitWeapon.FireEffect.HitVfxPrefab;
                    }
                    break;
                case PresentationReplayVfxKind.AsteroidDestruction:
                    if (catalog.TryGetAsteroid(replayEvent.DefinitionId, out AsteroidDefinition asteroid))
                        prefab = asteroid.DestructionVfxPrefab;
                    break;
            }
            if (prefab == null)
                return null;
            GameObject instance = UnityEngine.Object.Instantiate(prefab);
            PresentationTransform.ApplyWorldPosePreservingDepth(
                instance.transform,
                replayEvent.Position,
                replayEvent.Rotation);
            ApplyTeam(instance, replayEvent.TeamId, false);
            return instance;
        }

        /// <summary>
        /// Returns null unless the weapon exists, its fire effect is a continuous laser effect and
        /// the team has a palette.
        /// </summary>
        public ContinuousLaserVfxView CreateLaser(in PresentationReplayLaserDefinition laser)
        {
            if (!catalog.TryGetWeapon(laser.WeaponDefinitionId, out WeaponDefinition weapon)
                || !(weapon.FireEffect is ContinuousLaserEffectDefinition effect)
                || teamPresentation == null
                || !teamPresentation.TryGetPalette(new TeamId { Value = laser.TeamId }, out TeamVisualPalette palette))
                return null;
            return ContinuousLaserVfxView.Create(effect, palette);
        }

        /// <summary>
        /// Defense drones all use the game field's single prefab and ignore DefinitionId;
        /// projectiles resolve only for kinetic fire effects, and any other kind yields null.
        /// </summary>
        private GameObject ResolvePrefab(in PresentationReplayActorDefinition actor)
        {
            switch (actor.Kind)
            {
                case PresentationReplayActorKind.Ship:
                    return catalog.TryGetShip(actor.DefinitionId, out ShipDefinition ship)
                        ? ship.Prefab
                        : null;
                case PresentationReplayActorKind.DefenseDrone:
                    return catalog.GameField != null ? catalog.GameField.DefenseDronePrefab : null;
                case PresentationReplayActorKind.Asteroid:
                    return catalog.TryGetAsteroid(actor.DefinitionId, out AsteroidDefinition asteroid)
                        ? asteroid.Prefab
                        : null;
                case PresentationReplayActorKind.Projectile:
                    return catalog.TryGetWeapon(actor.DefinitionId, out WeaponDefinition weapon)
                        && weapon.FireEffect is KineticFireEffectDefinition effect
                        ? effect.ProjectilePrefab
                        : null;
            }
            return null;
        }

        /// <summary>
        /// Team VFX colors are always configured when a palette exists; surface materials are also
        /// applied when asked and a surface material is set, to every SpriteRenderer under root,
        /// inactive ones included.
        /// </summary>
        private void ApplyTeam(GameObject root, byte teamId, bool applySurface)
        {
            if (root == null || teamPresentation == null
                || !teamPresentation.TryGetPalette(new TeamId { Value = teamId }, out TeamVisualPalette palette))
                return;
            TeamVfxBinding.Configure(root, palette);
            if (!applySurface || teamPresentation.TeamSurfaceMaterial == null)
                return;
            SpriteRenderer[] renderers = root.GetComponentsInChildren<SpriteRenderer>(true);
            for (int index = 0; index < renderers.Length; ++index)
            {
                TeamSurfaceBinding.Apply(
                    renderers[index],
                    teamPresentation.TeamSurfaceMaterial,
                    palette.Surface,
                    propertyBlock);
            }
        }
    }

    /// <summary>
    /// Skips views for bodies outside the padded viewport while always keeping ships and defense drones.
    /// </summary>
    public static class PresentationReplayVisibility
    {
        /// <summary>
        /// Margin in viewport units around the 0..1 screen square; an x of -0.15 still passes,
        /// -0.25 does not.
        /// </summary>
        private const float ViewportPadding = 0.20f;

        public static bool ShouldCreateView(
            PresentationReplayActorKind kind,
            Vector3 viewportPosition)
        {
            if (kind == PresentationReplayActorKind.Ship || kind == PresentationReplayActorKind.DefenseDrone)
                return true;
            // A negative viewport z means the point is behind the camera, so such bodies get no
            // view even when x and y fall inside the padded bounds.
            return viewportPosition.z >= 0f
                && viewportPosition.x >= -ViewportPadding
                && viewportPosition.x <= 1f + ViewportPadding
                && viewportPosition.y >= -ViewportPadding
                && viewportPosition.y <= 1f + ViewportPadding;
        }
    }
}
