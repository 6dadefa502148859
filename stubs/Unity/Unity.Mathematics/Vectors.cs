// Part of the Unity stand-in: Unity.Mathematics vectors (see README, stubs/).
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct float2 : IEquatable<float2>
    {
        public float x, y;

        public float2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public float2(float v)
        {
            x = v;
            y = v;
        }

        /// <summary>
        /// Only the conversion to UnityEngine.Vector2 is defined here, while Unity.Mathematics also
        /// converts a Vector2 to float2 implicitly, so code that relies on that direction does not
        /// compile against this stub.
        /// </summary>
        public static implicit operator UnityEngine.Vector2(float2 v) => new UnityEngine.Vector2(v.x, v.y);

        public static float2 zero => default;

        public static implicit operator float2(float v) => new float2(v);

        public static float2 operator +(float2 a, float2 b) => new float2(a.x + b.x, a.y + b.y);
        public static float2 operator +(float2 a, float b) => new float2(a.x + b, a.y + b);
        public static float2 operator -(float2 a, float2 b) => new float2(a.x - b.x, a.y - b.y);
        public static float2 operator -(float2 a, float b) => new float2(a.x - b, a.y - b);
        public static float2 operator *(float2 a, float2 b) => new float2(a.x * b.x, a.y * b.y);
        public static float2 operator *(float2 a, float b) => new float2(a.x * b, a.y * b);
        public static float2 operator *(float a, float2 b) => new float2(a * b.x, a * b.y);
        public static float2 operator /(float2 a, float2 b) => new float2(a.x / b.x, a.y / b.y);
        public static float2 operator /(float2 a, float b) => new float2(a.x / b, a.y / b);
        public static float2 operator -(float2 a) => new float2(-a.x, -a.y);
        public static bool2 operator ==(float2 a, float2 b) => new bool2(a.x == b.x, a.y == b.y);
        public static bool2 operator !=(float2 a, float2 b) => new bool2(a.x != b.x, a.y != b.y);
        public static bool2 operator <(float2 a, float b) => new bool2(a.x < b, a.y < b);
        public static bool2 operator >(float2 a, float b) => new bool2(a.x > b, a.y > b);

        /// <summary>
        /// Uses float.Equals, under which NaN equals NaN, so here a NaN component still compares
        /// equal, whereas Unity compares components with ==, under which any NaN makes Equals
        /// false.
        /// </summary>
        public bool Equals(float2 other) => x.Equals(other.x) && y.Equals(other.y);
        public override bool Equals(object obj) => obj is float2 other && Equals(other);
        /// <summary>
        /// HashCode.Combine is seeded per process, so this value changes from run to run, unlike
        /// Unity, whose GetHashCode returns the deterministic math.hash of the components.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(x, y);
    }

    [Serializable]
    public struct float3 : IEquatable<float3>
    {
        public float x, y, z;

        public float3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float3(float2 xy, float z)
        {
            x = xy.x;
            y = xy.y;
            this.z = z;
        }

        public float2 xy
        {
            readonly get => new float2(x, y);
            set { x = value.x; y = value.y; }
        }

        public static implicit operator UnityEngine.Vector3(float3 v) => new UnityEngine.Vector3(v.x, v.y, v.z);
        public static implicit operator float3(UnityEngine.Vector3 v) => new float3(v.x, v.y, v.z);
        public static implicit operator float3(float v) => new float3(v, v, v);

        public static float3 zero => default;

        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator *(float3 a, float b) => new float3(a.x * b, a.y * b, a.z * b);
        public static float3 operator *(float a, float3 b) => new float3(a * b.x, a * b.y, a * b.z);
        public static float3 operator /(float3 a, float b) => new float3(a.x / b, a.y / b, a.z / b);
        public static float3 operator -(float3 a) => new float3(-a.x, -a.y, -a.z);
        public static bool3 operator ==(float3 a, float3 b) => new bool3(a.x == b.x, a.y == b.y, a.z == b.z);
        public static bool3 operator !=(float3 a, float3 b) => new bool3(a.x != b.x, a.y != b.y, a.z != b.z);

        public bool Equals(float3 other) => x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z);
        public override bool Equals(object obj) => obj is float3 other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
    }

    /// <summary>
    /// Holds components only, with no operators, equality or conversions, all of which Unity's
    /// float4 has.
    /// </summary>
    [Serializable]
    public struct float4
    {
        public float x, y, z, w;

        public float4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
    }

    [Serializable]
    public struct int2 : IEquatable<int2>
    {
        public int x, y;

        public int2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public static explicit operator int2(float2 v) => new int2((int)v.x, (int)v.y);

        public bool Equals(int2 other) => x.Equals(other.x) && y.Equals(other.y);
        public override bool Equals(object obj) => obj is int2 other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(x, y);
    }

    [Serializable]
    public struct uint2
    {
        public uint x, y;

        public uint2(uint x, uint y)
        {
            this.x = x;
            this.y = y;
        }
    }

    [Serializable]
    public struct uint3
    {
        public uint x, y, z;

        public uint3(uint x, uint y, uint z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    [Serializable]
    public struct uint4
    {
        public uint x, y, z, w;

        public uint4(uint x, uint y, uint z, uint w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
    }

    public struct bool2
    {
        public bool x, y;

        public bool2(bool x, bool y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct bool3
    {
        public bool x, y, z;

        public bool3(bool x, bool y, bool z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

}
