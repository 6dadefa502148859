// Part of the Unity stand-in: Unity.Entities entities, component kinds and component types (see README, stubs/).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Unity.Entities
{
    /// <summary>An entity: an index into its world's store and the version of that slot.</summary>
    public struct Entity : IEquatable<Entity>
    {
        public int Index;
        public int Version;

        public static Entity Null => default;

        public static bool operator ==(Entity a, Entity b) => a.Index == b.Index && a.Version == b.Version;
        public static bool operator !=(Entity a, Entity b) => !(a == b);
        public bool Equals(Entity other) => this == other;
        public override bool Equals(object obj) => obj is Entity e && this == e;
        public override int GetHashCode() => Index * 397 ^ Version;
        public override string ToString() => this == Null ? "Entity.Null" : $"Entity({Index}:{Version})";
    }

    public interface IQueryTypeParameter { }
    public interface IComponentData : IQueryTypeParameter { }
    public interface IBufferElementData { }
    public interface ISharedComponentData : IQueryTypeParameter { }
    public interface IEnableableComponent { }
    public interface ICleanupComponentData : IComponentData { }

    /// <summary>Marks a prefab entity: left out of queries unless asked for.</summary>
    public struct Prefab : IComponentData { }

    /// <summary>Marks a disabled entity: left out of queries unless asked for.</summary>
    public struct Disabled : IComponentData { }

    /// <summary>Enableable tag that says an entity is simulated this tick.</summary>
    public struct Simulate : IComponentData, IEnableableComponent { }

    /// <summary>The entities instantiated and destroyed together with a root (the root first).</summary>
    [InternalBufferCapacity(1)]
    public struct LinkedEntityGroup : IBufferElementData
    {
        public Entity Value;
        public static implicit operator LinkedEntityGroup(Entity e) => new LinkedEntityGroup { Value = e };
    }

    [AttributeUsage(AttributeTargets.Struct)]
    public sealed class InternalBufferCapacityAttribute : Attribute
    {
        public readonly int Capacity;
        public InternalBufferCapacityAttribute(int capacity) { Capacity = capacity; }
    }

    /// <summary>A component type with the access a query or system asks for.</summary>
    public struct ComponentType
    {
        public enum AccessMode { ReadWrite, ReadOnly, Exclude }

        internal Type m_Type;
        public AccessMode AccessModeType;

        public ComponentType(Type type, AccessMode accessMode = AccessMode.ReadWrite)
        {
            m_Type = type;
            AccessModeType = accessMode;
        }

        public Type GetManagedType() => m_Type;
        public bool IsZeroSized => ComponentTypeInfo.Get(m_Type).IsZeroSized;

        public static ComponentType ReadOnly<T>() => new ComponentType(typeof(T), AccessMode.ReadOnly);
        public static ComponentType ReadWrite<T>() => new ComponentType(typeof(T), AccessMode.ReadWrite);
        public static ComponentType Exclude<T>() => new ComponentType(typeof(T), AccessMode.Exclude);

        public static implicit operator ComponentType(Type type) => new ComponentType(type);
        public override string ToString() => m_Type?.Name ?? "None";
    }

    /// <summary>What the store knows about a component type: its kind, its slot id and how to make its column.</summary>
    internal sealed class ComponentTypeInfo
    {
        static readonly Dictionary<Type, ComponentTypeInfo> s_ByType = new Dictionary<Type, ComponentTypeInfo>();
        static readonly List<ComponentTypeInfo> s_ById = new List<ComponentTypeInfo>();

        public readonly Type Type;
        public readonly int Id;
        public readonly bool IsBuffer, IsShared, IsEnableable, IsManaged, IsCleanup, IsZeroSized;

        ComponentTypeInfo(Type type, int id)
        {
            Type = type;
            Id = id;
            IsBuffer = typeof(IBufferElementData).IsAssignableFrom(type);
            IsShared = typeof(ISharedComponentData).IsAssignableFrom(type);
            IsEnableable = typeof(IEnableableComponent).IsAssignableFrom(type);
            IsCleanup = typeof(ICleanupComponentData).IsAssignableFrom(type);
            IsManaged = !type.IsValueType;
            IsZeroSized = type.IsValueType && !IsBuffer
                && type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Length == 0;
        }

        public static ComponentTypeInfo Get(Type type)
        {
            lock (s_ByType)
            {
                if (!s_ByType.TryGetValue(type, out var info))
                {
                    info = new ComponentTypeInfo(type, s_ById.Count);
                    s_ById.Add(info);
                    s_ByType.Add(type, info);
                }
                return info;
            }
        }

        public Column CreateColumn()
        {
            var columnType = IsBuffer ? typeof(BufferColumn<>) : typeof(Column<>);
            return (Column)Activator.CreateInstance(columnType.MakeGenericType(Type), this);
        }
    }

    /// <summary>The id of a component type, cached per generic argument.</summary>
    internal static class TypeId<T>
    {
        public static readonly ComponentTypeInfo Info = ComponentTypeInfo.Get(typeof(T));
        public static readonly int Id = Info.Id;
    }

    /// <summary>Rewrites the Entity fields found inside a value (nested structs included).</summary>
    internal static class EntityRemap
    {
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        /// <summary>The fields of a struct type that hold an Entity somewhere inside; empty when none.</summary>
        internal static FieldInfo[] EntityFields(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out var cached))
                    return cached;
                s_Fields[type] = Array.Empty<FieldInfo>(); // guards recursion
                var list = new List<FieldInfo>();
                if (type.IsValueType && !type.IsPrimitive && !type.IsEnum && type != typeof(Entity))
                {
                    foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        var ft = f.FieldType;
                        if (ft == typeof(Entity) || (ft.IsValueType && !ft.IsPrimitive && !ft.IsEnum && EntityFields(ft).Length > 0))
                            list.Add(f);
                    }
                }
                var result = list.ToArray();
                s_Fields[type] = result;
                return result;
            }
        }

        internal static object RemapBoxed(object boxed, Func<Entity, Entity> map)
        {
            if (boxed == null)
                return null;
            if (boxed is Entity e)
                return map(e);
            var fields = EntityFields(boxed.GetType());
            foreach (var f in fields)
                f.SetValue(boxed, RemapBoxed(f.GetValue(boxed), map));
            return boxed;
        }
    }

    internal static class EntityRemap<T>
    {
        static readonly bool s_Has = typeof(T) == typeof(Entity) || EntityRemap.EntityFields(typeof(T)).Length > 0;

        public static T Remap(T value, Func<Entity, Entity> map)
        {
            if (!s_Has || map == null)
                return value;
            return (T)EntityRemap.RemapBoxed(value, map);
        }
    }
}
