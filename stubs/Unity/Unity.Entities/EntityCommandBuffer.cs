// Part of the Unity stand-in: Unity.Entities EntityCommandBuffer, recorded commands played back in order (see README, stubs/).
using System;
using System.Collections.Generic;
using Unity.Collections;

namespace Unity.Entities
{
    /// <summary>
    /// Records structural changes and plays them back later, in the order they were recorded.
    /// Entities created or instantiated by the buffer are deferred (negative index) until playback,
    /// which points every use of them (arguments and Entity fields in component values) at the real ones.
    /// Copies of one buffer share it.
    /// </summary>
    public struct EntityCommandBuffer : IDisposable
    {
        internal sealed class Data
        {
            public readonly List<Action<PlaybackState>> Commands = new List<Action<PlaybackState>>();
            public int NextDeferred;
            public bool PlayedBack;
            public bool Disposed;
        }

        internal sealed class PlaybackState
        {
            public EntityManager Manager;
            public readonly Dictionary<int, Entity> Created = new Dictionary<int, Entity>();
            public readonly Func<Entity, Entity> Map;

            public PlaybackState(EntityManager manager)
            {
                Manager = manager;
                Map = Resolve;
            }

            public Entity Resolve(Entity e)
            {
                if (e.Index >= 0)
                    return e;
                if (Created.TryGetValue(e.Index, out var real))
                    return real;
                throw new InvalidOperationException($"Deferred entity {e.Index} was not created by this command buffer.");
            }
        }

        internal Data m_Data;

        /// <summary>
        /// The allocator is ignored here and commands go into a managed list, whereas in Unity the
        /// allocator decides which memory the buffer records into.
        /// </summary>
        public EntityCommandBuffer(Allocator allocator)
        {
            m_Data = new Data();
        }

        public bool IsCreated => m_Data != null && !m_Data.Disposed;

        /// <summary>True when nothing has been recorded.</summary>
        public bool IsEmpty => m_Data == null || m_Data.Commands.Count == 0;

        void Record(Action<PlaybackState> command)
        {
            if (m_Data == null || m_Data.Disposed)
                throw new InvalidOperationException("The EntityCommandBuffer is not created or already disposed.");
            m_Data.Commands.Add(command);
        }

        Entity NewDeferred() => new Entity { Index = -(++m_Data.NextDeferred), Version = -1 };

        public Entity CreateEntity()
        {
            var deferred = NewDeferred();
            Record(p => p.Created[deferred.Index] = p.Manager.CreateEntity());
            return deferred;
        }

        public Entity Instantiate(Entity prefab)
        {
            var deferred = NewDeferred();
            Record(p => p.Created[deferred.Index] = p.Manager.Instantiate(p.Resolve(prefab)));
            return deferred;
        }

        public void DestroyEntity(Entity entity) => Record(p => p.Manager.DestroyEntity(p.Resolve(entity)));

        public void AddComponent<T>(Entity entity, T component) where T : IComponentData =>
            Record(p => p.Manager.AddComponentData(p.Resolve(entity), EntityRemap<T>.Remap(component, p.Map)));

        public void AddComponent<T>(Entity entity) => Record(p => p.Manager.AddComponent<T>(p.Resolve(entity)));

        public void SetComponent<T>(Entity entity, T component) where T : IComponentData =>
            Record(p => p.Manager.SetComponentData(p.Resolve(entity), EntityRemap<T>.Remap(component, p.Map)));

        public void RemoveComponent<T>(Entity entity) => Record(p => p.Manager.RemoveComponent<T>(p.Resolve(entity)));

        public void SetComponentEnabled<T>(Entity entity, bool value) =>
            Record(p => p.Manager.SetComponentEnabled<T>(p.Resolve(entity), value));

        public void SetName(Entity entity, FixedString64Bytes name)
        {
            string text = name.ToString();
            Record(p => p.Manager.SetName(p.Resolve(entity), text));
        }

        /// <summary>Adds (or replaces) a buffer; the returned buffer is filled now and copied in at playback.</summary>
        public DynamicBuffer<T> AddBuffer<T>(Entity entity) where T : struct, IBufferElementData
        {
            var data = new BufferData<T>(BufferData<T>.InternalCapacity());
            Record(p =>
            {
                var target = p.Manager.AddBuffer<T>(p.Resolve(entity));
                target.m_Data.EnsureCapacity(data.Length);
                for (int i = 0; i < data.Length; i++)
                    target.m_Data.Items[i] = EntityRemap<T>.Remap(data.Items[i], p.Map);
                target.m_Data.Length = data.Length;
            });
            return new DynamicBuffer<T>(data);
        }

        /// <summary>Replaces the contents of an existing buffer at playback.</summary>
        public DynamicBuffer<T> SetBuffer<T>(Entity entity) where T : struct, IBufferElementData
        {
            var data = new BufferData<T>(BufferData<T>.InternalCapacity());
            Record(p =>
            {
                var target = p.Manager.GetBuffer<T>(p.Resolve(entity));
                target.Clear();
                for (int i = 0; i < data.Length; i++)
                    target.Add(EntityRemap<T>.Remap(data.Items[i], p.Map));
            });
            return new DynamicBuffer<T>(data);
        }

        public void AppendToBuffer<T>(Entity entity, T element) where T : struct, IBufferElementData =>
            Record(p => p.Manager.GetBuffer<T>(p.Resolve(entity)).Add(EntityRemap<T>.Remap(element, p.Map)));

        public void Playback(EntityManager manager)
        {
            if (m_Data == null || m_Data.Disposed)
                throw new InvalidOperationException("The EntityCommandBuffer is not created or already disposed.");
            if (m_Data.PlayedBack)
                throw new InvalidOperationException("This EntityCommandBuffer was already played back.");
            m_Data.PlayedBack = true;
            var playback = new PlaybackState(manager);
            foreach (var command in m_Data.Commands.ToArray())
                command(playback);
        }

        public ParallelWriter AsParallelWriter() => new ParallelWriter { m_Buffer = this };

        public void Dispose()
        {
            if (m_Data != null)
            {
                m_Data.Disposed = true;
                m_Data.Commands.Clear();
            }
        }

        /// <summary>Records into the same buffer; the sort key is taken and commands keep their record order.</summary>
        public struct ParallelWriter
        {
            internal EntityCommandBuffer m_Buffer;

            public Entity Instantiate(int sortKey, Entity prefab) => m_Buffer.Instantiate(prefab);
            public void DestroyEntity(int sortKey, Entity entity) => m_Buffer.DestroyEntity(entity);
            public void AddComponent<T>(int sortKey, Entity entity, T component) where T : IComponentData => m_Buffer.AddComponent(entity, component);
            public void SetComponent<T>(int sortKey, Entity entity, T component) where T : IComponentData => m_Buffer.SetComponent(entity, component);
            public void AppendToBuffer<T>(int sortKey, Entity entity, T element) where T : struct, IBufferElementData => m_Buffer.AppendToBuffer(entity, element);
        }
    }
}
