// Part of the Unity stand-in: Unity.Entities IJobEntity and IJobChunk, run at once when scheduled (see README, stubs/).
using System;
using System.Collections.Generic;
using System.Reflection;
using Unity.Burst.Intrinsics;
using Unity.Jobs;

namespace Unity.Entities
{
    /// <summary>A job whose Execute method's parameters say which entities it runs on.</summary>
    public interface IJobEntity { }

    public interface IJobChunk
    {
        void Execute(in ArchetypeChunk chunk, int unfilteredChunkIndex, bool useEnabledMask, in v128 chunkEnabledMask);
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class EntityIndexInQueryAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class ChunkIndexInQueryAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class WithAllAttribute : Attribute
    {
        public WithAllAttribute(params Type[] types) { Types = types; }
        public Type[] Types { get; }
    }

    [AttributeUsage(AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class WithNoneAttribute : Attribute
    {
        public WithNoneAttribute(params Type[] types) { Types = types; }
        public Type[] Types { get; }
    }

    [AttributeUsage(AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class WithAnyAttribute : Attribute
    {
        public WithAnyAttribute(params Type[] types) { Types = types; }
        public Type[] Types { get; }
    }

    [AttributeUsage(AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class WithDisabledAttribute : Attribute
    {
        public WithDisabledAttribute(params Type[] types) { Types = types; }
        public Type[] Types { get; }
    }

    [AttributeUsage(AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class WithPresentAttribute : Attribute
    {
        public WithPresentAttribute(params Type[] types) { Types = types; }
        public Type[] Types { get; }
    }

    [AttributeUsage(AttributeTargets.Struct)]
    public sealed class WithOptionsAttribute : Attribute
    {
        public WithOptionsAttribute(EntityQueryOptions options) { Options = options; }
        public EntityQueryOptions Options { get; }
    }

    /// <summary>Change filters are not tracked: every matching entity counts as changed.</summary>
    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Parameter, AllowMultiple = true)]
    public sealed class WithChangeFilterAttribute : Attribute
    {
        public WithChangeFilterAttribute(params Type[] types) { Types = types; }
        public Type[] Types { get; }
    }

    public static class IJobEntityExtensions
    {
        /// <summary>
        /// Unlike Unity, which queues the job for a worker thread and returns a new handle that
        /// later jobs can depend on, this stub runs the job on the calling thread before returning
        /// and hands back dependsOn unchanged. Every change the job makes is therefore already
        /// visible when Schedule returns.
        /// </summary>
        public static JobHandle Schedule<T>(this T job, JobHandle dependsOn = default) where T : struct, IJobEntity
        {
            JobEntityRunner.Run(job, null);
            return dependsOn;
        }

        public static JobHandle Schedule<T>(this T job, EntityQuery query, JobHandle dependsOn = default) where T : struct, IJobEntity
        {
            JobEntityRunner.Run(job, query);
            return dependsOn;
        }

        /// <summary>
        /// ScheduleParallel behaves the same as Schedule here: no worker threads are used, entities
        /// are visited one at a time, and dependsOn is returned as is.
        /// </summary>
        public static JobHandle ScheduleParallel<T>(this T job, JobHandle dependsOn = default) where T : struct, IJobEntity
        {
            JobEntityRunner.Run(job, null);
            return dependsOn;
        }

        public static JobHandle ScheduleParallel<T>(this T job, EntityQuery query, JobHandle dependsOn = default) where T : struct, IJobEntity
        {
            JobEntityRunner.Run(job, query);
            return dependsOn;
        }

        public static void Run<T>(this T job) where T : struct, IJobEntity => JobEntityRunner.Run(job, null);
        public static void Run<T>(this T job, EntityQuery query) where T : struct, IJobEntity => JobEntityRunner.Run(job, query);
    }

    public static class JobChunkExtensions
    {
        /// <summary>
        /// Scheduling an IJobChunk likewise runs it at once on the calling thread and returns
        /// dependsOn, where Unity would defer the work and return a new handle.
        /// </summary>
        public static JobHandle Schedule<T>(this T jobData, EntityQuery query, JobHandle dependsOn = default) where T : struct, IJobChunk
        {
            Run(jobData, query);
            return dependsOn;
        }

        public static JobHandle ScheduleParallel<T>(this T jobData, EntityQuery query, JobHandle dependsOn = default) where T : struct, IJobChunk
        {
            Run(jobData, query);
            return dependsOn;
        }

        /// <summary>Runs the job on one chunk holding every entity that matches the query now.</summary>
        public static void Run<T>(this T jobData, EntityQuery query) where T : struct, IJobChunk
        {
            var entities = query.Snapshot();
            if (entities.Count == 0)
                return;
            // Unity calls Execute once per chunk of matching entities, each with its own index and
            // enabled mask. This stub passes one chunk holding every match, index 0,
            // useEnabledMask false and a default mask.
            var chunk = new ArchetypeChunk(query.m_Store, entities.ToArray());
            jobData.Execute(in chunk, 0, false, default);
        }
    }

    /// <summary>Runs an IJobEntity: its Execute parameters (read by reflection) choose and receive the entities.</summary>
    internal static class JobEntityRunner
    {
        enum Kind { Value, RefRW, RefRO, EnabledRW, EnabledRO, Buffer, Entity, EntityIndex, ChunkIndex }

        sealed class Param
        {
            public Kind Kind;
            public Type Component;
            public bool WriteBack;
            public Func<EntityStore, int, object> Make;
        }

        sealed class Plan
        {
            public MethodInfo Execute;
            public Param[] Params;
            public QuerySpec Spec;
        }

        static readonly Dictionary<Type, Plan> s_Plans = new Dictionary<Type, Plan>();

        static Plan PlanFor(Type jobType)
        {
            lock (s_Plans)
            {
                if (s_Plans.TryGetValue(jobType, out var plan))
                    return plan;
                var execute = jobType.GetMethod("Execute", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?? throw new InvalidOperationException($"{jobType} has no Execute method.");
                var spec = new QuerySpec();
                var list = new List<Param>();
                foreach (var p in execute.GetParameters())
                {
                    var t = p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType;
                    var param = new Param();
                    if (p.GetCustomAttribute<EntityIndexInQueryAttribute>() != null)
                        param.Kind = Kind.EntityIndex;
                    else if (p.GetCustomAttribute<ChunkIndexInQueryAttribute>() != null)
                        param.Kind = Kind.ChunkIndex;
                    else if (t == typeof(Entity))
                        param.Kind = Kind.Entity;
                    else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(RefRW<>))
                        param.Kind = Kind.RefRW;
                    else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(RefRO<>))
                        param.Kind = Kind.RefRO;
                    else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(EnabledRefRW<>))
                        param.Kind = Kind.EnabledRW;
                    else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(EnabledRefRO<>))
                        param.Kind = Kind.EnabledRO;
                    else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(DynamicBuffer<>))
                        param.Kind = Kind.Buffer;
                    else
                        param.Kind = Kind.Value;

                    switch (param.Kind)
                    {
                        case Kind.Value:
                            param.Component = t;
                            param.WriteBack = p.ParameterType.IsByRef && !p.IsIn;
                            spec.AddAll(t);
                            break;
                        case Kind.RefRW:
                        case Kind.RefRO:
                        case Kind.Buffer:
                            param.Component = t.GetGenericArguments()[0];
                            spec.AddAll(param.Component);
                            break;
                        case Kind.EnabledRW:
                        case Kind.EnabledRO:
                            param.Component = t.GetGenericArguments()[0];
                            spec.AddPresent(param.Component);
                            break;
                    }
                    if (param.Kind != Kind.Value && param.Component != null)
                    {
                        param.Make = (Func<EntityStore, int, object>)typeof(JobEntityRunner)
                            .GetMethod(nameof(BoxedElement), BindingFlags.Static | BindingFlags.NonPublic)
                            .MakeGenericMethod(t).Invoke(null, null);
                    }
                    list.Add(param);
                }
                foreach (var a in jobType.GetCustomAttributes<WithAllAttribute>()) foreach (var t in a.Types) spec.AddAll(t);
                foreach (var a in jobType.GetCustomAttributes<WithNoneAttribute>()) foreach (var t in a.Types) spec.AddNone(t);
                foreach (var a in jobType.GetCustomAttributes<WithAnyAttribute>()) foreach (var t in a.Types) spec.AddAny(t);
                foreach (var a in jobType.GetCustomAttributes<WithDisabledAttribute>()) foreach (var t in a.Types) spec.AddDisabled(t);
                foreach (var a in jobType.GetCustomAttributes<WithPresentAttribute>()) foreach (var t in a.Types) spec.AddPresent(t);
                var options = jobType.GetCustomAttribute<WithOptionsAttribute>();
                if (options != null)
                    spec.Options |= options.Options;
                plan = new Plan { Execute = execute, Params = list.ToArray(), Spec = spec };
                s_Plans.Add(jobType, plan);
                return plan;
            }
        }

        static Func<EntityStore, int, object> BoxedElement<T>() => (s, i) => QueryElement<T>.Get(s, i);

        internal static void Run(object job, EntityQuery query)
        {
            var plan = PlanFor(job.GetType());
            var store = query?.m_Store ?? SystemAPI.CurrentStore;
            query ??= new EntityQuery(store, plan.Spec);
            var entities = query.Snapshot();
            var args = new object[plan.Params.Length];
            int entityIndex = 0;
            foreach (var e in entities)
            {
                if (!store.Exists(e) || !query.Matches(e.Index))
                    continue;
                int index = e.Index;
                for (int k = 0; k < args.Length; k++)
                {
                    var p = plan.Params[k];
                    switch (p.Kind)
                    {
                        case Kind.Value:
                            args[k] = store.GetColumn(p.Component, false)?.GetBoxed(index)
                                ?? throw new InvalidOperationException($"{e} has no {p.Component.Name} for {job.GetType().Name}.");
                            break;
                        case Kind.Entity: args[k] = e; break;
                        case Kind.EntityIndex: args[k] = entityIndex; break;
                        // Every entity gets chunk index 0 here, while Unity passes the index of
                        // the entity's chunk within the query.
                        case Kind.ChunkIndex: args[k] = 0; break;
                        default: args[k] = p.Make(store, index); break;
                    }
                }
                plan.Execute.Invoke(job, args);
                for (int k = 0; k < args.Length; k++)
                {
                    var p = plan.Params[k];
                    if (p.WriteBack && store.Exists(e))
                        store.GetColumn(p.Component, false)?.WriteBoxed(index, args[k]);
                }
                entityIndex++;
            }
        }
    }
}
