/*
 * Reconstructs a continuous laser beam from a weapon entity for replay recording. A weapon missing
 * any required component yields false; otherwise the mounted position is derived from the weapon
 * and, when available, its owner's transform, the muzzle offset is applied with the weapon's
 * rotation, and a definition plus a per-frame beam sample are returned under the caller's laser
 * id.
 */
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Scripting;

namespace EVTATOR
{
    public static class PresentationReplayLaserCapture
    {
        public static bool TryCapture(
            EntityManager entityManager,
            Entity weapon,
            int laserId,
            out PresentationReplayLaserDefinition definition,
            out PresentationReplayLaserSample sample)
        {
            if (!entityManager.Exists(weapon) ||
                !entityManager.HasComponent<LocalTransform>(weapon) ||
                !entityManager.HasComponent<WeaponOwner>(weapon) ||
                !entityManager.HasComponent<WeaponMountOffset>(weapon) ||
                !entityManager.HasComponent<WeaponMuzzleOffset>(weapon) ||
                !entityManager.HasComponent<GameplayDefinitionId>(weapon) ||
                !entityManager.HasComponent<ContinuousLaserState>(weapon))
            {
                definition = default;
                sample = default;
                return false;
            }

            WeaponOwner owner = entityManager.GetComponentData<WeaponOwner>(weapon);
            // The owner is optional; without a live owner carrying LocalTransform, a default
            // transform is passed together with a false flag for WeaponPresentationMath to handle.
            bool hasOwnerTransform = owner.Value != Entity.Null &&
                                     entityManager.Exists(owner.Value) &&
                                     entityManager.HasComponent<LocalTransform>(owner.Value);
            LocalTransform ownerTransform = hasOwnerTransform
                ? entityManager.GetComponentData<LocalTransform>(owner.Value)
                : default;
            LocalTransform weaponTransform = entityManager.GetComponentData<LocalTransform>(weapon);
            Unity.Mathematics.float2 mount = entityManager.GetComponentData<WeaponMountOffset>(weapon).Value;
            Unity.Mathematics.float3 mountedPosition = WeaponPresentationMath.ResolvePosition(
                in weaponTransform,
                in ownerTransform,
                mount,
                hasOwnerTransform);
            Unity.Mathematics.float2 muzzle = entityManager.GetComponentData<WeaponMuzzleOffset>(weapon).Value;
            // Muzzle offset is turned by the weapon's own rotation, not the owner's.
            Unity.Mathematics.float3 origin = WeaponMuzzleMath.ResolveWorldPosition(
                mountedPosition,
                weaponTransform.Rotation,
                muzzle);
            ContinuousLaserState laser = entityManager.GetComponentData<ContinuousLaserState>(weapon);
            // Team comes from WeaponPresenter.ResolveTeam rather than a component read here.
            TeamId team = WeaponPresenter.ResolveTeam(entityManager, weapon);
            GameplayDefinitionId definitionId = entityManager.GetComponentData<GameplayDefinitionId>(weapon);
            // Converted to a managed string because the replay definition stores a string id.
            string definitionText = definitionId.Value.ToString();

            definition = new PresentationReplayLaserDefinition(
                laserId,
                definitionText,
                team.Value);
            // The beam end takes X and Y from the laser state but the muzzle's Z, so the recorded
            // beam lies flat at muzzle depth.
            sample = new PresentationReplayLaserSample(
                laserId,
                new Vector3(origin.x, origin.y, origin.z),
                new Vector3(
                    laser.EndPosition.x,
                    laser.EndPosition.y,
                    origin.z),
                laser.IsFiring != 0,
                laser.HasContact != 0);
            return true;
        }
    }
}
