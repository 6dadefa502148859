// Part of the Unity stand-in: ParticleSystem with its modules as value holders; particles are counted with their lifetimes, not drawn (see README, stubs/).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public enum ParticleSystemSimulationSpace
    {
        Local = 0,
        World = 1
    }

    public enum ParticleSystemScalingMode
    {
        Hierarchy = 0,
        Local = 1,
        Shape = 2
    }

    public enum ParticleSystemShapeType
    {
        Sphere = 0,
        Box = 5
    }

    public enum ParticleSystemTrailMode
    {
        PerParticle = 0
    }

    public enum ParticleSystemRenderMode
    {
        Billboard = 0,
        Stretch = 1
    }

    /// <summary>AddComponent brings its ParticleSystemRenderer with it, as in Unity.</summary>
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        private readonly List<double> particleDeaths = new List<double>();
        /// <summary>
        /// Only Play, Pause, Stop and Simulate change this flag, so playOnAwake is stored but never
        /// starts the system, and a non-looping system keeps playing past its duration; Unity
        /// starts such a system on awake and stops a non-looping one once its duration is over.
        /// </summary>
        private bool playing;

        // Module values, held here so that the module structs (copies, as in Unity) all reach the same state.
        private bool loop = true;
        private int maxParticles = 1000;
        private bool playOnAwake = true;
        private float simulationSpeed = 1f;
        private ParticleSystemSimulationSpace simulationSpace;
        private ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
        private float duration = 5f;
        private MinMaxCurve startDelay = new MinMaxCurve(0f);
        private MinMaxCurve startLifetime = new MinMaxCurve(5f);
        private MinMaxCurve startSpeed = new MinMaxCurve(5f);
        private MinMaxCurve startSize = new MinMaxCurve(1f);
        private MinMaxGradient startColor = new MinMaxGradient(Color.white);
        private bool emissionEnabled = true;
        private MinMaxCurve rateOverTime = new MinMaxCurve(10f);
        private MinMaxCurve rateOverDistance = new MinMaxCurve(0f);
        private bool shapeEnabled = true;
        private ParticleSystemShapeType shapeType = ParticleSystemShapeType.Sphere;
        private Vector3 shapeScale = Vector3.one;
        private bool trailsEnabled;
        private bool trailsInheritParticleColor;
        private MinMaxCurve trailsLifetime = new MinMaxCurve(1f);
        private ParticleSystemTrailMode trailsMode;
        private float trailsRatio = 1f;
        private MinMaxCurve trailsWidthOverTrail = new MinMaxCurve(1f);
        private bool colorOverLifetimeEnabled;
        private MinMaxGradient colorOverLifetimeColor = new MinMaxGradient(Color.white);
        private bool velocityEnabled;
        private MinMaxCurve velocityX = new MinMaxCurve(0f);
        private MinMaxCurve velocityY = new MinMaxCurve(0f);
        private MinMaxCurve velocityZ = new MinMaxCurve(0f);
        private ParticleSystemSimulationSpace velocitySpace;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public TrailModule trails => new TrailModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);

        public bool isPlaying => playing;

        internal int particleCount
        {
            get
            {
                // Particles age by Time.timeAsDouble alone, so they keep ageing while the system
                // is paused and simulationSpeed has no effect; in Unity, paused particles keep
                // their age and simulationSpeed scales their ageing.
                particleDeaths.RemoveAll(death => death <= Time.timeAsDouble);
                return particleDeaths.Count;
            }
        }

        public void Play() => Play(true);

        /// <summary>
        /// This only sets the flag and emits nothing over time, so only particles from Emit are
        /// ever counted; Unity emits at the emission rate while the system plays.
        /// </summary>
        public void Play(bool withChildren) => ForEach(withChildren, system => system.playing = true);

        public void Pause(bool withChildren) => ForEach(withChildren, system => system.playing = false);

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            ForEach(withChildren, system =>
            {
                system.playing = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
                {
                    system.particleDeaths.Clear();
                }
            });
        }

        /// <summary>
        /// Fast-forwards by t seconds: particles that would have died by then are gone (with restart, the old ones are cleared first);
        /// no new particles are spawned since emission is not simulated.
        /// </summary>
        public void Simulate(float t, bool withChildren, bool restart, bool fixedTimeStep)
        {
            // fixedTimeStep is ignored and t is not scaled by simulationSpeed; in Unity, a true
            // fixedTimeStep makes it step in fixed increments.
            ForEach(withChildren, system =>
            {
                if (restart)
                {
                    system.particleDeaths.Clear();
                }

                for (int i = 0; i < system.particleDeaths.Count; i++)
                {
                    system.particleDeaths[i] -= t;
                }

                system.playing = false;
            });
        }

        /// <summary>Emits particles that live for the given lifetime (the main module's when not set).</summary>
        public void Emit(EmitParams emitParams, int count)
        {
            // Only the lifetime is used, and from the main module only its constant; the position,
            // velocity, size and colour in emitParams are kept nowhere, while in Unity each
            // emitted particle takes them on.
            float lifetime = emitParams.LifetimeSet ? emitParams.startLifetime : startLifetime.constant;
            for (int i = 0; i < count && particleCount < maxParticles; i++)
            {
                particleDeaths.Add(Time.timeAsDouble + lifetime);
            }
        }

        /// <summary>Playing, or has particles still alive.</summary>
        public bool IsAlive(bool withChildren)
        {
            bool alive = false;
            ForEach(withChildren, system => alive |= system.playing || system.particleCount > 0);
            return alive;
        }

        private void ForEach(bool withChildren, Action<ParticleSystem> action)
        {
            if (withChildren)
            {
                foreach (ParticleSystem system in gameObject.GetComponentsInChildren<ParticleSystem>(true))
                {
                    action(system);
                }
            }
            else
            {
                action(this);
            }
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) { this.constant = constant; }

            public float constant { get; set; }

            /// <summary>The upper constant; a constant curve has one value.</summary>
            public float constantMax => constant;

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            internal MinMaxGradient(Color color) { this.color = color; gradient = null; }
            internal MinMaxGradient(Gradient gradient) { color = Color.white; this.gradient = gradient; }

            internal Color color { get; }
            internal Gradient gradient { get; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        public struct EmitParams
        {
            private float lifetime;
            internal bool LifetimeSet;

            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float startSize { get; set; }
            public Color32 startColor { get; set; }

            public float startLifetime
            {
                get => lifetime;
                set
                {
                    lifetime = value;
                    LifetimeSet = true;
                }
            }
        }

        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) { this.system = system; }

            public bool loop { get => system.loop; set => system.loop = value; }
            public int maxParticles { get => system.maxParticles; set => system.maxParticles = value; }
            public bool playOnAwake { get => system.playOnAwake; set => system.playOnAwake = value; }
            public float simulationSpeed { get => system.simulationSpeed; set => system.simulationSpeed = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => system.simulationSpace; set => system.simulationSpace = value; }
            public ParticleSystemScalingMode scalingMode { get => system.scalingMode; set => system.scalingMode = value; }
            public float duration { get => system.duration; set => system.duration = value; }
            public MinMaxCurve startDelay { get => system.startDelay; set => system.startDelay = value; }
            public MinMaxCurve startLifetime { get => system.startLifetime; set => system.startLifetime = value; }
            public float startLifetimeMultiplier { get => system.startLifetime.constant; set => system.startLifetime = value; }
            public MinMaxCurve startSpeed { get => system.startSpeed; set => system.startSpeed = value; }
            public float startSpeedMultiplier { get => system.startSpeed.constant; set => system.startSpeed = value; }
            public MinMaxCurve startSize { get => system.startSize; set => system.startSize = value; }
            public float startSizeMultiplier { get => system.startSize.constant; set => system.startSize = value; }
            public MinMaxGradient startColor { get => system.startColor; set => system.startColor = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system) { this.system = system; }

            public bool enabled { get => system.emissionEnabled; set => system.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => system.rateOverTime; set => system.rateOverTime = value; }
            public float rateOverTimeMultiplier { get => system.rateOverTime.constant; set => system.rateOverTime = value; }
            public float rateOverDistanceMultiplier { get => system.rateOverDistance.constant; set => system.rateOverDistance = value; }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem system;

            internal ShapeModule(ParticleSystem system) { this.system = system; }

            public bool enabled { get => system.shapeEnabled; set => system.shapeEnabled = value; }
            public ParticleSystemShapeType shapeType { get => system.shapeType; set => system.shapeType = value; }
            public Vector3 scale { get => system.shapeScale; set => system.shapeScale = value; }
        }

        public struct TrailModule
        {
            private readonly ParticleSystem system;

            internal TrailModule(ParticleSystem system) { this.system = system; }

            public bool enabled { get => system.trailsEnabled; set => system.trailsEnabled = value; }
            public bool inheritParticleColor { get => system.trailsInheritParticleColor; set => system.trailsInheritParticleColor = value; }
            public MinMaxCurve lifetime { get => system.trailsLifetime; set => system.trailsLifetime = value; }
            public ParticleSystemTrailMode mode { get => system.trailsMode; set => system.trailsMode = value; }
            public float ratio { get => system.trailsRatio; set => system.trailsRatio = value; }
            public MinMaxCurve widthOverTrail { get => system.trailsWidthOverTrail; set => system.trailsWidthOverTrail = value; }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem system;

            internal ColorOverLifetimeModule(ParticleSystem system) { this.system = system; }

            public bool enabled { get => system.colorOverLifetimeEnabled; set => system.colorOverLifetimeEnabled = value; }
            public MinMaxGradient color { get => system.colorOverLifetimeColor; set => system.colorOverLifetimeColor = value; }
        }

        public struct VelocityOverLifetimeModule
        {
            private readonly ParticleSystem system;

            internal VelocityOverLifetimeModule(ParticleSystem system) { this.system = system; }

            public bool enabled { get => system.velocityEnabled; set => system.velocityEnabled = value; }
            public MinMaxCurve x { get => system.velocityX; set => system.velocityX = value; }
            public MinMaxCurve y { get => system.velocityY; set => system.velocityY = value; }
            public MinMaxCurve z { get => system.velocityZ; set => system.velocityZ = value; }
            public float xMultiplier { get => system.velocityX.constant; set => system.velocityX = value; }
            public float yMultiplier { get => system.velocityY.constant; set => system.velocityY = value; }
            public float zMultiplier { get => system.velocityZ.constant; set => system.velocityZ = value; }
            public ParticleSystemSimulationSpace space { get => system.velocitySpace; set => system.velocitySpace = value; }
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public float lengthScale { get; set; } = 2f;
        public float velocityScale { get; set; }
        public Material trailMaterial { get; set; }
    }
}
