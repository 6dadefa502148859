// Part of the Unity stand-in: Unity.Mathematics quaternion, rigid transform and matrices (see README, stubs/).
using System;

namespace Unity.Mathematics
{
    /// <summary>A rotation held as a float4 (x, y, z imaginary, w real).</summary>
    [Serializable]
    public struct quaternion
    {
        public float4 value;

        public static readonly quaternion identity = new quaternion(0f, 0f, 0f, 1f);

        public quaternion(float x, float y, float z, float w)
        {
            value = new float4(x, y, z, w);
        }

        /// <summary>Rotation about the z axis by <paramref name="angle"/> radians.</summary>
        public static quaternion RotateZ(float angle)
        {
            math.sincos(0.5f * angle, out float s, out float c);
            return new quaternion(0f, 0f, s, c);
        }

        /// <summary>Rotation about a unit axis by <paramref name="angle"/> radians.</summary>
        public static quaternion AxisAngle(float3 axis, float angle)
        {
            math.sincos(0.5f * angle, out float s, out float c);
            return new quaternion(axis.x * s, axis.y * s, axis.z * s, c);
        }

        /// <summary>Rotation whose z axis points along <paramref name="forward"/> and y axis toward <paramref name="up"/> (both unit length).</summary>
        public static quaternion LookRotation(float3 forward, float3 up)
        {
            float3 right = math.normalize(math.cross(up, forward));
            float3 newUp = math.cross(forward, right);
            return FromBasis(right, newUp, forward);
        }

        // Converts the orthonormal basis (columns of a rotation matrix) to a unit quaternion.
        private static quaternion FromBasis(float3 c0, float3 c1, float3 c2)
        {
            float m00 = c0.x, m10 = c0.y, m20 = c0.z;
            float m01 = c1.x, m11 = c1.y, m21 = c1.z;
            float m02 = c2.x, m12 = c2.y, m22 = c2.z;
            float trace = m00 + m11 + m22;
            quaternion q;
            if (trace > 0f)
            {
                float s = MathF.Sqrt(trace + 1f) * 2f;
                q = new quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
            }
            else if (m00 > m11 && m00 > m22)
            {
                float s = MathF.Sqrt(1f + m00 - m11 - m22) * 2f;
                q = new quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
            }
            else if (m11 > m22)
            {
                float s = MathF.Sqrt(1f + m11 - m00 - m22) * 2f;
                q = new quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
            }
            else
            {
                float s = MathF.Sqrt(1f + m22 - m00 - m11) * 2f;
                q = new quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
            }
            return math.normalize(q);
        }

        public static implicit operator UnityEngine.Quaternion(quaternion q) =>
            new UnityEngine.Quaternion(q.value.x, q.value.y, q.value.z, q.value.w);

        public static implicit operator quaternion(UnityEngine.Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);
    }

    /// <summary>A rotation followed by a translation.</summary>
    [Serializable]
    public struct RigidTransform
    {
        public quaternion rot;
        public float3 pos;

        public static readonly RigidTransform identity = new RigidTransform(quaternion.identity, float3.zero);

        public RigidTransform(quaternion rotation, float3 translation)
        {
            rot = rotation;
            pos = translation;
        }
    }

    /// <summary>A 3x4 matrix held as four float3 columns (an affine transform without its last row).</summary>
    [Serializable]
    public struct float3x4
    {
        public float3 c0, c1, c2, c3;
    }
}
