// Part of the Unity stand-in: Unity.Burst attributes, inert (see README, stubs/).
using System;

namespace Unity.Burst
{
    /// <summary>Marks code for the Burst compiler; the stand-in runs it as ordinary .NET code.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Assembly)]
    public sealed class BurstCompileAttribute : Attribute
    {
        public bool DisableDirectCall { get; set; }
    }

    /// <summary>Code that Burst would strip; the stand-in always runs it, as managed code does.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public sealed class BurstDiscardAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Struct | AttributeTargets.Method)]
    public sealed class NoAliasAttribute : Attribute
    {
    }
}
