// Part of the Unity stand-in: Unity.Entities.Hybrid.Baking authoring marker (see README, stubs/).
using UnityEngine;

namespace Unity.Entities.Hybrid.Baking
{
    /// <summary>On a prefab's root: baking gives the entity a LinkedEntityGroup of the root and its children.</summary>
    public class LinkedEntityGroupAuthoring : MonoBehaviour { }
}
