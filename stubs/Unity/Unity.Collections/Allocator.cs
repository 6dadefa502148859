// Part of the Unity stand-in: Unity.Collections allocators and job-field attributes (see README, stubs/).
using System;

namespace Unity.Collections
{
    /// <summary>Where Unity would allocate native memory. The stand-in uses managed memory, so the value is only kept.</summary>
    public enum Allocator
    {
        None = 1,
        Temp = 2,
        Persistent = 4,
    }

    public static class AllocatorManager
    {
        /// <summary>An allocator handle; containers take it where Unity's do and ignore it.</summary>
        public struct AllocatorHandle
        {
            internal Allocator Value;

            public static implicit operator AllocatorHandle(Allocator allocator) => new AllocatorHandle { Value = allocator };
        }
    }

    /// <summary>Whether a new native array's memory is zeroed. Managed arrays always start zeroed.</summary>
    public enum NativeArrayOptions
    {
        ClearMemory = 1,
    }

    /// <summary>Marks a job field as read-only to Unity's job safety checks; inert here.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class ReadOnlyAttribute : Attribute
    {
    }
}
