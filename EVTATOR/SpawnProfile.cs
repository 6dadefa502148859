/*
 * Describes one spawn setup: a prefab, a target count, an area given by a center and a size, a
 * minimum distance, a safe radius and a seed. The overridden validation hook requires a prefab,
 * and a prefab is the only reference it checks.
 */
using UnityEngine;

namespace EVTATOR
{
    [CreateAssetMenu(menuName = "EVTATOR/Gameplay/Spawn Profile", fileName = "SpawnProfile")]
    public sealed class SpawnProfile : GameplayDefinition
    {
        [SerializeField] private GameObject prefab;
        [SerializeField, Min(0)] private int targetCount = 6;
        [SerializeField] private Vector2 center = Vector2.zero;
        [SerializeField] private Vector2 areaSize = new Vector2(24f, 14f);
        [SerializeField, Min(0f)] private float minimumDistance = 2.2f;
        [SerializeField, Min(0f)] private float safeRadius = 2.5f;
        [SerializeField] private uint seed = 1337;

        public GameObject Prefab => prefab;
        public int TargetCount => targetCount;
        public Vector2 Center => center;
        public Vector2 AreaSize => areaSize;
        public float MinimumDistance => minimumDistance;
        public float SafeRadius => safeRadius;
        public uint Seed => seed;

        protected override bool TryValidateDefinition(out string error)
        {
            if (prefab == null)
            {
                error = name + " requires a spawn prefab.";
                return false;
            }
            // Zero passes each of these tests, so a count of 0 or an area of zero width is valid.
            // The center and the seed are not checked and accept any value.
            if (targetCount < 0 || areaSize.x < 0f || areaSize.y < 0f
                || minimumDistance < 0f || safeRadius < 0f)
            {
                error = name + " contains an invalid spawn value.";
                return false;
            }

            error = null;
            return true;
        }
    }
}
