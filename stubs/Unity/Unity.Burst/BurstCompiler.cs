// Part of the Unity stand-in: Unity.Burst function pointers (see README, stubs/).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Unity.Burst
{
    /// <summary>A native pointer to a compiled delegate.</summary>
    public readonly struct FunctionPointer<T>
    {
        public FunctionPointer(IntPtr ptr)
        {
            Value = ptr;
        }

        public IntPtr Value { get; }
    }

    public static class BurstCompiler
    {
        // The delegates behind handed-out pointers stay reachable for the life of the process.
        private static readonly List<Delegate> KeptAlive = new List<Delegate>();

        /// <summary>
        /// Stands in for Burst compilation: the managed delegate is marshalled to a native
        /// callable pointer (see <see cref="Marshal.GetFunctionPointerForDelegate(Delegate)"/>).
        /// </summary>
        public static FunctionPointer<T> CompileFunctionPointer<T>(T delegateMethod) where T : class
        {
            var d = (Delegate)(object)delegateMethod ?? throw new ArgumentNullException(nameof(delegateMethod));
            lock (KeptAlive)
                KeptAlive.Add(d);
            return new FunctionPointer<T>(Marshal.GetFunctionPointerForDelegate(d));
        }
    }
}
