/*
 * Bakes a weapon owner entity with its starting fire state and aim. The aim direction is the
 * transform's 2D up vector, normalized, with straight up as the fallback when it has no x/y
 * length.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace EVTATOR
{
    public sealed class WeaponOwnerAuthoring : MonoBehaviour
    {
        [SerializeField] private bool initiallyFiring;

        private sealed class WeaponOwnerBaker : Baker<WeaponOwnerAuthoring>
        {
            public override void Bake(WeaponOwnerAuthoring authoring)
            {
                Entity ownerEntity = GetEntity(TransformUsageFlags.Dynamic);
                float2 initialAim = math.normalizesafe(
                    new float2(authoring.transform.up.x, authoring.transform.up.y),
                    new float2(0f, 1f));
                AddComponent(ownerEntity, new FireInput
                {
                    IsFiring = authoring.initiallyFiring
                });
                AddComponent(ownerEntity, new AimDirection { Value = initialAim });
                // The aim target sits ten units along the aim direction, so from position (2,3)
                // facing up it starts at (2,13).
                AddComponent(ownerEntity, new AimTargetPosition
                {
                    Value = new float2(authoring.transform.position.x, authoring.transform.position.y) +
                            initialAim * 10f
                });
            }
        }
    }
}
