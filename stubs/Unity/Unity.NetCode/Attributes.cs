// Part of the Unity stand-in: Unity.NetCode ghost attributes, read by the in-process ghost mirror (see README, stubs/).
using System;

namespace Unity.NetCode
{
    /// <summary>Which instances of a ghost prefab keep a component.</summary>
    [Flags]
    public enum GhostPrefabType
    {
        None = 0,
        InterpolatedClient = 1,
        PredictedClient = 2,
        Client = InterpolatedClient | PredictedClient,
        Server = 4,
        AllPredicted = Server | PredictedClient,
        All = Client | Server,
    }

    /// <summary>Whether a component's data goes to the ghost's owner, to the others, or to all.</summary>
    [Flags]
    public enum SendToOwnerType
    {
        None = 0,
        SendToOwner = 1,
        SendToNonOwner = 2,
        All = SendToOwner | SendToNonOwner,
    }

    public enum SmoothingAction
    {
        Clamp = 0,
        Interpolate = 1,
        InterpolateAndExtrapolate = 3,
    }

    /// <summary>A replicated field. The mirror copies whole components that carry one.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class GhostFieldAttribute : Attribute
    {
        public int Quantization { get; set; } = -1;
        public SmoothingAction Smoothing { get; set; } = SmoothingAction.Clamp;
    }

    /// <summary>How a component of a ghost is replicated.</summary>
    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class)]
    public sealed class GhostComponentAttribute : Attribute
    {
        public GhostPrefabType PrefabType { get; set; } = GhostPrefabType.All;
        public SendToOwnerType OwnerSendType { get; set; } = SendToOwnerType.All;
        public bool SendDataForChildEntity { get; set; }
    }

    /// <summary>Replicates the enabled bit of an enableable component.</summary>
    [AttributeUsage(AttributeTargets.Struct)]
    public sealed class GhostEnabledBitAttribute : Attribute
    {
    }

    /// <summary>Declares a struct as a replication variant of another component type.</summary>
    [AttributeUsage(AttributeTargets.Struct)]
    public sealed class GhostComponentVariationAttribute : Attribute
    {
        public GhostComponentVariationAttribute(Type componentType, string displayName = null, bool isTestVariant = false)
        {
            ComponentType = componentType;
            DisplayName = displayName;
            IsTestVariant = isTestVariant;
        }

        public Type ComponentType { get; }
        public string DisplayName { get; }
        public bool IsTestVariant { get; }
    }
}
