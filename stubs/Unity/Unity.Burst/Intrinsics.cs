// Part of the Unity stand-in: Unity.Burst.Intrinsics v128 (see README, stubs/).
using System.Runtime.InteropServices;

namespace Unity.Burst.Intrinsics
{
    /// <summary>A 128-bit value (for chunk jobs, the enabled-entity mask: bit i = entity i).</summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct v128
    {
        [FieldOffset(0)] public ulong ULong0;
        [FieldOffset(8)] public ulong ULong1;

        public v128(ulong a, ulong b)
        {
            ULong0 = a;
            ULong1 = b;
        }
    }
}
