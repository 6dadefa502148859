using Unity.Burst;
using Unity.Entities;
using Unity.Transforms;
using Unity.Mathematics;

namespace EVTATOR
{
    /*
     * EN: Updates AimDirection from the separate AimTargetPosition before rotation. Requires no scene MonoBehaviour proxy.
     * RU: Обновляет AimDirection из отдельного AimTargetPosition до rotation. Не требует scene MonoBehaviour proxy.
     */
    [BurstCompile]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(WeaponMountSystem))]
    [UpdateAfter(typeof(WeaponAimTargetSystem))]
    [UpdateAfter(typeof(AiWeaponAimSystem))]
    [UpdateBefore(typeof(AimRotationSystem))]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    public partial struct AimDirectionFromTargetSystem : ISystem
    {
        /*
         * EN: Requires AimTargetPosition. Does not run movement, AI, combat, or networking.
         * RU: Требует AimTargetPosition. Не запускает movement, AI, боевую логику или сетевой код.
         */
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<AimTargetPosition>();
        }

        /*
         * EN: Stores a normalized mount-to-target direction into AimDirection. Coincident positions keep the previous unit direction; no runtime validation is logged here.
         * RU: Записывает нормализованное mount-to-target направление в AimDirection. Одинаковые позиции сохраняют прошлое unit-направление; runtime-валидация в этом месте не логируется.
         */
        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            //EN: Direction uses the actual mount/projectile origin, not the parent ship root. RU: Направление использует реальный mount/projectile origin, а не корень корабля.
            foreach (var (transform, target, direction) in
                SystemAPI.Query<RefRO<LocalTransform>, RefRO<AimTargetPosition>, RefRW<AimDirection>>())
            {
                // Only the xy plane is used. The z of the mount position is ignored, and entities
                // need all three components to be updated.
                float2 delta =
                    target.ValueRO.Value
                    - transform.ValueRO.Position.xy;

                // Normalizing a near-zero delta divides by almost nothing and yields NaN.
                // Coincident positions therefore leave the previous unit direction untouched.
                if (math.lengthsq(delta) > math.EPSILON)
                    direction.ValueRW.Value = math.normalize(delta);
            }
        }
    }
}
