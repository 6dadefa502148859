// Part of the Unity stand-in: Unity.NetCode ghost authoring (marks a prefab as a ghost) and its baker (see README, stubs/).
using System.Text;
using Unity.Entities;

namespace Unity.NetCode
{
    /// <summary>Marks a prefab as a ghost: its instances on a server are mirrored into the clients.</summary>
    public class GhostAuthoringComponent : UnityEngine.MonoBehaviour
    {
        /// <summary>The ghost is owned by a connection: it bakes a <see cref="GhostOwner"/> that the game sets at runtime.</summary>
        public bool HasOwner;
    }

    /// <summary>
    /// Gives the ghost prefab its <see cref="GhostType"/> (a hash of the prefab's name, the same in every world) and,
    /// when it has an owner, a <see cref="GhostOwner"/>.
    /// </summary>
    internal sealed class GhostAuthoringComponentBaker : Baker<GhostAuthoringComponent>
    {
        public override void Bake(GhostAuthoringComponent authoring)
        {
            var entity = GetEntity(TransformUsageFlags.Dynamic);
            AddComponent(entity, TypeOf(authoring.gameObject.name));
            if (authoring.HasOwner)
                AddComponent<GhostOwner>(entity);
        }

        internal static GhostType TypeOf(string name)
        {
            // Four FNV-1a passes with different seeds over the UTF-8 name.
            var bytes = Encoding.UTF8.GetBytes(name ?? string.Empty);
            int Hash(uint seed)
            {
                uint hash = 2166136261u ^ seed;
                foreach (var b in bytes)
                    hash = (hash ^ b) * 16777619u;
                return (int)hash;
            }
            return new GhostType { guid0 = Hash(0), guid1 = Hash(0x9e3779b9u), guid2 = Hash(0x85ebca6bu), guid3 = Hash(0xc2b2ae35u) };
        }
    }
}
