// Part of the Unity stand-in: Unity.Entities blob assets and object references (see README, stubs/).
using System;
using Unity.Collections;

namespace Unity.Entities
{
    /// <summary>Where a blob's root value lives; copies of a reference share it.</summary>
    internal sealed class BlobHolder<T> where T : struct
    {
        public T Value;
        public bool Disposed;
    }

    /// <summary>A reference to an immutable blob whose root is a T.</summary>
    public struct BlobAssetReference<T> : IDisposable where T : struct
    {
        internal BlobHolder<T> m_Holder;

        public bool IsCreated => m_Holder != null && !m_Holder.Disposed;

        public ref T Value
        {
            get
            {
                if (!IsCreated)
                    throw new InvalidOperationException($"The BlobAssetReference<{typeof(T).Name}> is not created or already disposed.");
                return ref m_Holder.Value;
            }
        }

        /// <summary>A blob holding a copy of the given root value.</summary>
        public static BlobAssetReference<T> Create(T value) => new BlobAssetReference<T> { m_Holder = new BlobHolder<T> { Value = value } };

        public void Dispose()
        {
            if (m_Holder != null)
            {
                m_Holder.Disposed = true;
                m_Holder.Value = default;
            }
        }
    }

    /// <summary>An array inside a blob; elements are reached by reference.</summary>
    public struct BlobArray<T> where T : struct
    {
        internal T[] m_Items;

        public int Length => m_Items?.Length ?? 0;

        public ref T this[int index] => ref m_Items[index];
    }

    /// <summary>An array being filled by a BlobBuilder.</summary>
    public readonly struct BlobBuilderArray<T> where T : struct
    {
        readonly T[] m_Items;

        internal BlobBuilderArray(T[] items) { m_Items = items; }

        public ref T this[int index] => ref m_Items[index];
    }

    /// <summary>Builds a blob: the root first, then its arrays through references into it.</summary>
    public struct BlobBuilder : IDisposable
    {
        object m_Root;

        public BlobBuilder(Allocator allocator, int initialChunkSize = 65536) { m_Root = null; }

        public ref T ConstructRoot<T>() where T : struct
        {
            var holder = new BlobHolder<T>();
            m_Root = holder;
            return ref holder.Value;
        }

        public BlobBuilderArray<T> Allocate<T>(ref BlobArray<T> ptr, int length) where T : struct
        {
            if (length < 0)
                throw new ArgumentOutOfRangeException(nameof(length));
            ptr.m_Items = new T[length];
            return new BlobBuilderArray<T>(ptr.m_Items);
        }

        public BlobAssetReference<T> CreateBlobAssetReference<T>(Allocator allocator) where T : struct
        {
            if (!(m_Root is BlobHolder<T> holder))
                throw new InvalidOperationException($"The builder's root is not a {typeof(T).Name}.");
            return new BlobAssetReference<T> { m_Holder = new BlobHolder<T> { Value = holder.Value } };
        }

        public void Dispose() { m_Root = null; }
    }

    /// <summary>A reference to a managed (UnityEngine) object kept in an unmanaged component.</summary>
    public struct UnityObjectRef<T> where T : class
    {
        public T Value { get; set; }

        public static implicit operator UnityObjectRef<T>(T instance) => new UnityObjectRef<T> { Value = instance };
    }

    /// <summary>Marks generated code with the baking version it was made for.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class BakingVersionAttribute : Attribute
    {
        public BakingVersionAttribute(bool excludeFromVersioning) { }
    }
}
