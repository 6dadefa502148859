// Part of the Unity stand-in: Unity.Collections.LowLevel.Unsafe memory helpers (see README, stubs/).
namespace Unity.Collections.LowLevel.Unsafe
{
    public static class UnsafeUtility
    {
        /// <summary>The size in bytes of an unmanaged value of type T.</summary>
        public static int SizeOf<T>() where T : struct => System.Runtime.CompilerServices.Unsafe.SizeOf<T>();
    }
}
