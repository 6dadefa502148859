// Part of the Unity stand-in: Unity.Mathematics math functions (see README, stubs/).
using System;

namespace Unity.Mathematics
{
    public static partial class math
    {
        public const float PI = 3.14159265358979323846f;
        public const float PI2 = PI * 2f;
        public const float EPSILON = 1.1920928955078125e-7f;
        /// <summary>
        /// Private here, whereas Unity.Mathematics exposes FLT_MIN_NORMAL as a public constant, so
        /// only code inside math can use it; normalizesafe compares the squared length against it.
        /// </summary>
        private const float FLT_MIN_NORMAL = 1.175494351e-38f;

        // min / max
        public static int min(int x, int y) => x < y ? x : y;
        public static uint min(uint x, uint y) => x < y ? x : y;
        public static long min(long x, long y) => x < y ? x : y;
        public static float min(float x, float y) => float.IsNaN(y) || x < y ? x : y;
        public static double min(double x, double y) => double.IsNaN(y) || x < y ? x : y;
        public static float2 min(float2 x, float2 y) => new float2(min(x.x, y.x), min(x.y, y.y));
        public static float3 min(float3 x, float3 y) => new float3(min(x.x, y.x), min(x.y, y.y), min(x.z, y.z));

        public static int max(int x, int y) => x > y ? x : y;
        public static uint max(uint x, uint y) => x > y ? x : y;
        public static long max(long x, long y) => x > y ? x : y;
        public static float max(float x, float y) => float.IsNaN(y) || x > y ? x : y;
        public static double max(double x, double y) => double.IsNaN(y) || x > y ? x : y;
        public static float2 max(float2 x, float2 y) => new float2(max(x.x, y.x), max(x.y, y.y));
        public static float3 max(float3 x, float3 y) => new float3(max(x.x, y.x), max(x.y, y.y), max(x.z, y.z));

        public static float cmin(float2 x) => min(x.x, x.y);

        // clamp / saturate
        public static int clamp(int x, int a, int b) => max(a, min(b, x));
        public static float clamp(float x, float a, float b) => max(a, min(b, x));
        public static double clamp(double x, double a, double b) => max(a, min(b, x));
        public static float2 clamp(float2 x, float2 a, float2 b) => max(a, min(b, x));

        public static float saturate(float x) => clamp(x, 0f, 1f);
        public static double saturate(double x) => clamp(x, 0d, 1d);
        public static float2 saturate(float2 x) => clamp(x, float2.zero, new float2(1f));

        // abs / sign
        public static int abs(int x) => x < 0 ? -x : x;
        public static float abs(float x) => MathF.Abs(x);
        public static double abs(double x) => Math.Abs(x);
        public static float2 abs(float2 x) => new float2(abs(x.x), abs(x.y));
        public static float3 abs(float3 x) => new float3(abs(x.x), abs(x.y), abs(x.z));

        /// <summary>-1 for negative, 1 for positive, 0 for zero (and NaN).</summary>
        public static float sign(float x) => x > 0f ? 1f : x < 0f ? -1f : 0f;
        public static float2 sign(float2 x) => new float2(sign(x.x), sign(x.y));

        // rounding
        public static float floor(float x) => MathF.Floor(x);
        public static double floor(double x) => Math.Floor(x);
        public static float2 floor(float2 x) => new float2(floor(x.x), floor(x.y));
        public static float ceil(float x) => MathF.Ceiling(x);
        public static double ceil(double x) => Math.Ceiling(x);
        /// <summary>Nearest integral value; halves go to the even neighbour.</summary>
        public static float round(float x) => MathF.Round(x);
        public static float frac(float x) => x - floor(x);

        // powers and transcendental functions
        public static float sqrt(float x) => MathF.Sqrt(x);
        public static float rsqrt(float x) => 1f / MathF.Sqrt(x);
        public static float pow(float x, float y) => MathF.Pow(x, y);
        public static double pow(double x, double y) => Math.Pow(x, y);
        public static float exp(float x) => MathF.Exp(x);
        public static float sin(float x) => MathF.Sin(x);
        public static double sin(double x) => Math.Sin(x);
        public static float cos(float x) => MathF.Cos(x);
        public static double cos(double x) => Math.Cos(x);
        public static float acos(float x) => MathF.Acos(x);
        public static float atan2(float y, float x) => MathF.Atan2(y, x);
        public static double atan2(double y, double x) => Math.Atan2(y, x);

        public static void sincos(float x, out float s, out float c)
        {
            s = MathF.Sin(x);
            c = MathF.Cos(x);
        }

        public static float radians(float x) => x * (PI / 180f);
        public static float degrees(float x) => x * (180f / PI);

        // interpolation
        public static float lerp(float x, float y, float s) => x + s * (y - x);
        public static double lerp(double x, double y, double s) => x + s * (y - x);
        public static float2 lerp(float2 x, float2 y, float s) => x + s * (y - x);
        public static float3 lerp(float3 x, float3 y, float s) => x + s * (y - x);

        // finiteness
        public static bool isfinite(float x) => float.IsFinite(x);
        public static bool isfinite(double x) => double.IsFinite(x);
        public static bool2 isfinite(float2 x) => new bool2(isfinite(x.x), isfinite(x.y));
        public static bool isinf(float x) => float.IsInfinity(x);

        public static bool all(bool2 x) => x.x && x.y;
        public static bool all(bool3 x) => x.x && x.y && x.z;
        public static bool any(bool2 x) => x.x || x.y;

        // geometry
        public static float dot(float2 x, float2 y) => x.x * y.x + x.y * y.y;
        public static float dot(float3 x, float3 y) => x.x * y.x + x.y * y.y + x.z * y.z;
        public static float dot(float4 x, float4 y) => x.x * y.x + x.y * y.y + x.z * y.z + x.w * y.w;

        public static float3 cross(float3 x, float3 y) =>
            new float3(x.y * y.z - x.z * y.y, x.z * y.x - x.x * y.z, x.x * y.y - x.y * y.x);

        public static float length(float2 x) => MathF.Sqrt(dot(x, x));
        public static float length(float3 x) => MathF.Sqrt(dot(x, x));
        public static float lengthsq(float2 x) => dot(x, x);
        public static float lengthsq(float3 x) => dot(x, x);
        public static float lengthsq(float4 x) => dot(x, x);
        public static float distance(float2 x, float2 y) => length(y - x);
        public static float distance(float3 x, float3 y) => length(y - x);
        public static float distancesq(float2 x, float2 y) => lengthsq(y - x);
        public static float distancesq(float3 x, float3 y) => lengthsq(y - x);

        public static float2 normalize(float2 x) => rsqrt(dot(x, x)) * x;
        public static float3 normalize(float3 x) => rsqrt(dot(x, x)) * x;

        /// <summary>The unit vector of <paramref name="x"/>, or <paramref name="defaultvalue"/> when it is too short to normalize.</summary>
        public static float2 normalizesafe(float2 x, float2 defaultvalue = default)
        {
            float len = dot(x, x);
            return len > FLT_MIN_NORMAL ? x * rsqrt(len) : defaultvalue;
        }

        public static float3 normalizesafe(float3 x, float3 defaultvalue = default)
        {
            float len = dot(x, x);
            return len > FLT_MIN_NORMAL ? x * rsqrt(len) : defaultvalue;
        }

        // bits
        public static uint asuint(float x) => BitConverter.SingleToUInt32Bits(x);
        public static float asfloat(uint x) => BitConverter.UInt32BitsToSingle(x);

        // quaternions
        public static float dot(quaternion a, quaternion b) => dot(a.value, b.value);

        public static quaternion normalize(quaternion q)
        {
            float4 v = q.value;
            float s = rsqrt(dot(v, v));
            return new quaternion(v.x * s, v.y * s, v.z * s, v.w * s);
        }

        /// <summary>The inverse rotation (conjugate over the squared norm).</summary>
        public static quaternion inverse(quaternion q)
        {
            float4 v = q.value;
            float s = 1f / dot(v, v);
            return new quaternion(-v.x * s, -v.y * s, -v.z * s, v.w * s);
        }

        /// <summary>Hamilton product: the rotation <paramref name="b"/> followed by <paramref name="a"/>.</summary>
        public static quaternion mul(quaternion a, quaternion b)
        {
            float4 p = a.value, q = b.value;
            return new quaternion(
                p.w * q.x + p.x * q.w + p.y * q.z - p.z * q.y,
                p.w * q.y - p.x * q.z + p.y * q.w + p.z * q.x,
                p.w * q.z + p.x * q.y - p.y * q.x + p.z * q.w,
                p.w * q.w - p.x * q.x - p.y * q.y - p.z * q.z);
        }

        /// <summary>Rotates a vector by a unit quaternion.</summary>
        public static float3 mul(quaternion q, float3 v)
        {
            float3 u = new float3(q.value.x, q.value.y, q.value.z);
            float3 t = 2f * cross(u, v);
            return v + q.value.w * t + cross(u, t);
        }

        public static float3 rotate(quaternion q, float3 v) => mul(q, v);

        /// <summary>The rotated z axis.</summary>
        public static float3 forward(quaternion q) => mul(q, new float3(0f, 0f, 1f));

        /// <summary>Spherical interpolation along the shorter arc.</summary>
        public static quaternion slerp(quaternion q1, quaternion q2, float t)
        {
            float4 a = q1.value, b = q2.value;
            float d = dot(a, b);
            if (d < 0f)
            {
                d = -d;
                b = new float4(-b.x, -b.y, -b.z, -b.w);
            }
            float wa, wb;
            if (d < 0.9995f)
            {
                float angle = MathF.Acos(d);
                float sinAngle = MathF.Sin(angle);
                wa = MathF.Sin((1f - t) * angle) / sinAngle;
                wb = MathF.Sin(t * angle) / sinAngle;
            }
            else
            {
                // Nearly parallel: linear blend, normalized below.
                wa = 1f - t;
                wb = t;
            }
            // This stub normalizes the result on both branches, whereas Unity normalizes only in
            // the near-parallel branch (through nlerp) and otherwise returns the weighted sum as
            // it is, so the two can differ by rounding.
            return normalize(new quaternion(
                wa * a.x + wb * b.x, wa * a.y + wb * b.y, wa * a.z + wb * b.z, wa * a.w + wb * b.w));
        }
    }
}
