// Part of the Unity stand-in: Unity.Entities store, one column per component type (see README, stubs/).
using System;
using System.Collections.Generic;

namespace Unity.Entities
{
    /// <summary>One component type's values for every entity slot, indexed by entity index.</summary>
    internal abstract class Column
    {
        public readonly ComponentTypeInfo Info;
        public bool[] Has = new bool[16];
        public bool[] Off = new bool[16]; // enableable components: true when the bit is cleared
        public int Count;
        /// <summary>The slots that have the component (Members[0..Count)); Slot[index] is its place there.</summary>
        public int[] Members = new int[16];
        int[] m_Slot = new int[16];

        protected Column(ComponentTypeInfo info) { Info = info; }

        public bool Contains(int index) => index < Has.Length && Has[index];
        public bool IsEnabled(int index) => !Off[index];

        public void EnsureCapacity(int n)
        {
            if (n <= Has.Length)
                return;
            int size = Math.Max(n, Has.Length * 2);
            Array.Resize(ref Has, size);
            Array.Resize(ref Off, size);
            Array.Resize(ref Members, size);
            Array.Resize(ref m_Slot, size);
            Grow(size);
        }

        protected abstract void Grow(int size);
        /// <summary>Adds the component with its default value (an empty buffer for buffers).</summary>
        public abstract void AddDefault(int index);
        public abstract void Remove(int index);
        public abstract object GetBoxed(int index);
        public abstract void SetBoxed(int index, object value);
        /// <summary>Overwrites the value of a slot that has the component (the enabled bit stays).</summary>
        public abstract void WriteBoxed(int index, object value);
        /// <summary>Copies the value of slot src into slot dst of column to (same type), remapping Entity fields.</summary>
        public abstract void CopyTo(int src, Column to, int dst, Func<Entity, Entity> remap);

        protected void MarkAdded(int index)
        {
            EnsureCapacity(index + 1);
            if (!Has[index])
            {
                m_Slot[index] = Count;
                Members[Count++] = index;
                Off[index] = false;
            }
            Has[index] = true;
        }

        protected void MarkRemoved(int index)
        {
            if (Has[index])
            {
                int slot = m_Slot[index];
                int last = Members[--Count];
                Members[slot] = last;
                m_Slot[last] = slot;
            }
            Has[index] = false;
            Off[index] = false;
        }
    }

    internal sealed class Column<T> : Column
    {
        public T[] Data = new T[16];

        public Column(ComponentTypeInfo info) : base(info) { }

        protected override void Grow(int size) => Array.Resize(ref Data, size);

        public override void AddDefault(int index)
        {
            bool had = Contains(index);
            MarkAdded(index);
            if (!had)
                Data[index] = Info.IsManaged && Info.Type.GetConstructor(Type.EmptyTypes) != null
                    ? (T)Activator.CreateInstance(typeof(T))
                    : default;
        }

        public void Set(int index, T value)
        {
            MarkAdded(index);
            Data[index] = value;
        }

        public override void Remove(int index)
        {
            if (!Contains(index))
                return;
            MarkRemoved(index);
            Data[index] = default;
        }

        public override object GetBoxed(int index) => Data[index];
        public override void SetBoxed(int index, object value) => Set(index, value == null ? default : (T)value);
        public override void WriteBoxed(int index, object value) => Data[index] = value == null ? default : (T)value;

        public override void CopyTo(int src, Column to, int dst, Func<Entity, Entity> remap)
        {
            var value = Data[src];
            if (Info.IsManaged && value is ICloneable cloneable)
                value = (T)cloneable.Clone();
            var target = (Column<T>)to;
            target.Set(dst, EntityRemap<T>.Remap(value, remap));
            target.Off[dst] = Off[src];
        }
    }

    /// <summary>The elements of one entity's buffer.</summary>
    internal sealed class BufferData<T>
    {
        public T[] Items;
        public int Length;

        public BufferData(int capacity) { Items = new T[Math.Max(capacity, 1)]; }

        public void EnsureCapacity(int n)
        {
            if (n > Items.Length)
                Array.Resize(ref Items, Math.Max(n, Items.Length * 2));
        }

        public BufferData<T> Clone(Func<Entity, Entity> remap)
        {
            var copy = new BufferData<T>(Items.Length) { Length = Length };
            for (int i = 0; i < Length; i++)
                copy.Items[i] = EntityRemap<T>.Remap(Items[i], remap);
            return copy;
        }

        internal static int InternalCapacity()
        {
            var attr = (InternalBufferCapacityAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(InternalBufferCapacityAttribute));
            // Without the attribute this stub starts a buffer at 8 elements, unlike Unity, which
            // derives the default internal capacity from a 128-byte budget divided by the element
            // size.
            return attr?.Capacity ?? 8;
        }
    }

    internal sealed class BufferColumn<T> : Column
    {
        public BufferData<T>[] Data = new BufferData<T>[16];

        public BufferColumn(ComponentTypeInfo info) : base(info) { }

        protected override void Grow(int size) => Array.Resize(ref Data, size);

        public override void AddDefault(int index)
        {
            bool had = Contains(index);
            MarkAdded(index);
            if (!had)
                Data[index] = new BufferData<T>(BufferData<T>.InternalCapacity());
        }

        public void Set(int index, BufferData<T> data)
        {
            MarkAdded(index);
            Data[index] = data;
        }

        public override void Remove(int index)
        {
            if (!Contains(index))
                return;
            MarkRemoved(index);
            Data[index] = null;
        }

        public override object GetBoxed(int index) => Data[index];
        public override void SetBoxed(int index, object value) => Set(index, ((BufferData<T>)value).Clone(null));
        public override void WriteBoxed(int index, object value) => Data[index] = (BufferData<T>)value;

        public override void CopyTo(int src, Column to, int dst, Func<Entity, Entity> remap)
        {
            var target = (BufferColumn<T>)to;
            target.Set(dst, Data[src].Clone(remap));
            target.Off[dst] = Off[src];
        }
    }

    /// <summary>
    /// A world's entities: a version and liveness per slot, and one column per component type.
    /// Slot 0 is never used, so Entity.Null never exists.
    /// </summary>
    internal sealed class EntityStore
    {
        public readonly World World;
        public int[] Versions = new int[64];
        public bool[] Alive = new bool[64];
        public bool[] IsSystem = new bool[64];
        public bool[] CleanupPending = new bool[64];
        public int Capacity = 1; // next never-used slot
        public int AliveCount;
        readonly Queue<int> m_Free = new Queue<int>();
        public Column[] Columns = new Column[64];
        public readonly List<Column> ColumnList = new List<Column>();
        public readonly Dictionary<int, string> Names = new Dictionary<int, string>();
        /// <summary>Bumped on each structural change; lets queries know a snapshot may be stale.</summary>
        public int StructuralVersion;

        public EntityStore(World world) { World = world; }

        public bool Exists(Entity e) =>
            e.Index > 0 && e.Index < Capacity && Alive[e.Index] && Versions[e.Index] == e.Version;

        public Entity EntityAt(int index) => new Entity { Index = index, Version = Versions[index] };

        public Column GetColumn(ComponentTypeInfo info, bool create)
        {
            if (info.Id < Columns.Length && Columns[info.Id] != null)
                return Columns[info.Id];
            if (!create)
                return null;
            if (info.Id >= Columns.Length)
                Array.Resize(ref Columns, Math.Max(info.Id + 1, Columns.Length * 2));
            var column = info.CreateColumn();
            column.EnsureCapacity(Versions.Length);
            Columns[info.Id] = column;
            ColumnList.Add(column);
            return column;
        }

        public Column GetColumn(Type type, bool create) => GetColumn(ComponentTypeInfo.Get(type), create);

        public Column<T> GetColumn<T>(bool create)
        {
            int id = TypeId<T>.Id;
            if (id < Columns.Length && Columns[id] != null)
                return (Column<T>)Columns[id];
            return (Column<T>)GetColumn(TypeId<T>.Info, create);
        }

        public BufferColumn<T> GetBufferColumn<T>(bool create)
        {
            int id = TypeId<T>.Id;
            if (id < Columns.Length && Columns[id] != null)
                return (BufferColumn<T>)Columns[id];
            return (BufferColumn<T>)GetColumn(TypeId<T>.Info, create);
        }

        public Entity Create()
        {
            int index;
            if (m_Free.Count > 0)
            {
                index = m_Free.Dequeue();
            }
            else
            {
                index = Capacity++;
                if (index >= Versions.Length)
                {
                    int size = Versions.Length * 2;
                    Array.Resize(ref Versions, size);
                    Array.Resize(ref Alive, size);
                    Array.Resize(ref IsSystem, size);
                    Array.Resize(ref CleanupPending, size);
                }
                Versions[index] = 1;
            }
            Alive[index] = true;
            IsSystem[index] = false;
            CleanupPending[index] = false;
            AliveCount++;
            StructuralVersion++;
            return EntityAt(index);
        }

        public void CheckExists(Entity e)
        {
            if (!Exists(e))
                throw new ArgumentException($"{e} does not exist in world '{World?.Name}'.");
        }

        public bool Has(Entity e, ComponentTypeInfo info)
        {
            if (!Exists(e))
                return false;
            var column = GetColumn(info, false);
            return column != null && column.Contains(e.Index);
        }

        public void Add(Entity e, ComponentTypeInfo info)
        {
            CheckExists(e);
            var column = GetColumn(info, true);
            if (!column.Contains(e.Index))
            {
                column.AddDefault(e.Index);
                StructuralVersion++;
            }
        }

        public void Remove(Entity e, ComponentTypeInfo info)
        {
            if (!Exists(e))
                return;
            var column = GetColumn(info, false);
            if (column == null || !column.Contains(e.Index))
                return;
            column.Remove(e.Index);
            StructuralVersion++;
            if (CleanupPending[e.Index] && info.IsCleanup && !HasAnyCleanup(e.Index))
                Free(e.Index);
        }

        bool HasAnyCleanup(int index)
        {
            foreach (var c in ColumnList)
                if (c.Info.IsCleanup && c.Contains(index))
                    return true;
            return false;
        }

        /// <summary>Destroys an entity and, when it is a group root, the rest of its LinkedEntityGroup.</summary>
        public void Destroy(Entity e)
        {
            if (!Exists(e))
                return;
            var group = GetBufferColumn<LinkedEntityGroup>(false);
            if (group != null && group.Contains(e.Index))
            {
                var data = group.Data[e.Index];
                var members = new Entity[data.Length];
                for (int i = 0; i < data.Length; i++)
                    members[i] = data.Items[i].Value;
                DestroySingle(e);
                foreach (var member in members)
                    DestroySingle(member);
                return;
            }
            DestroySingle(e);
        }

        void DestroySingle(Entity e)
        {
            if (!Exists(e) || CleanupPending[e.Index])
                return;
            int index = e.Index;
            bool keep = HasAnyCleanup(index);
            foreach (var c in ColumnList)
                if (c.Contains(index) && !(keep && c.Info.IsCleanup))
                    c.Remove(index);
            StructuralVersion++;
            if (keep)
                CleanupPending[index] = true;
            else
                Free(index);
        }

        void Free(int index)
        {
            foreach (var c in ColumnList)
                if (c.Contains(index))
                    c.Remove(index);
            Alive[index] = false;
            CleanupPending[index] = false;
            IsSystem[index] = false;
            Versions[index]++;
            Names.Remove(index);
            AliveCount--;
            StructuralVersion++;
            m_Free.Enqueue(index);
        }

        /// <summary>
        /// Instantiates a prefab: the whole LinkedEntityGroup when it has one, else the entity alone.
        /// Entity fields inside the copies that name a member of the group are pointed at its copy.
        /// The copies lose the Prefab tag. Returns the copy of the root.
        /// </summary>
        public Entity Instantiate(Entity source)
        {
            CheckExists(source);
            var sources = new List<Entity>();
            var group = GetBufferColumn<LinkedEntityGroup>(false);
            if (group != null && group.Contains(source.Index))
            {
                var data = group.Data[source.Index];
                for (int i = 0; i < data.Length; i++)
                    if (Exists(data.Items[i].Value) && !sources.Contains(data.Items[i].Value))
                        sources.Add(data.Items[i].Value);
            }
            if (!sources.Contains(source))
                sources.Insert(0, source);

            var map = new Dictionary<Entity, Entity>();
            foreach (var s in sources)
                map[s] = Create();
            Func<Entity, Entity> remap = x => map.TryGetValue(x, out var y) ? y : x;

            int prefabId = TypeId<Prefab>.Id;
            foreach (var s in sources)
            {
                int dst = map[s].Index;
                foreach (var c in ColumnList)
                {
                    if (!c.Contains(s.Index) || c.Info.Id == prefabId || c.Info.IsCleanup)
                        continue;
                    c.CopyTo(s.Index, c, dst, remap);
                }
            }
            StructuralVersion++;
            return map[source];
        }

        /// <summary>The columns that hold a component of the entity in this slot.</summary>
        public IEnumerable<Column> ColumnsOf(int index)
        {
            foreach (var c in ColumnList)
                if (c.Contains(index))
                    yield return c;
        }
    }
}
