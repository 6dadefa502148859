// Part of the Unity stand-in: UnityEngine.Rendering volumes, profiles and renderer enums keep their values (see README, stubs/).
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum LightProbeUsage
    {
        Off = 0,
        BlendProbes = 1
    }

    public enum ReflectionProbeUsage
    {
        Off = 0,
        BlendProbes = 1
    }

    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1
    }

    /// <summary>A post-processing effect in a profile.</summary>
    public abstract class VolumeComponent : ScriptableObject
    {
        public bool active { get; set; } = true;
    }

    public class VolumeParameter<T>
    {
        public VolumeParameter(T value) { this.value = value; }

        public T value { get; set; }
        public bool overrideState { get; set; }

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }
    }

    public sealed class MinFloatParameter : VolumeParameter<float>
    {
        /// <summary>
        /// This stub ignores the min argument and keeps values below it, while Unity's
        /// MinFloatParameter clamps its value to min.
        /// </summary>
        public MinFloatParameter(float value, float min) : base(value) { }
    }

    /// <summary>The effects of a volume.</summary>
    public sealed class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (VolumeComponent candidate in components)
            {
                if (candidate is T match)
                {
                    component = match;
                    return true;
                }
            }

            component = null;
            return false;
        }
    }

    public sealed class Volume : Behaviour
    {
        private VolumeProfile instance;

        public VolumeProfile sharedProfile { get; set; }

        /// <summary>The volume's own copy of the shared profile, made on first access (as Unity does).</summary>
        public VolumeProfile profile
        {
            get
            {
                if (instance == null)
                {
                    instance = sharedProfile != null ? Object.Instantiate(sharedProfile) : ScriptableObject.CreateInstance<VolumeProfile>();
                    var copies = new List<VolumeComponent>();
                    foreach (VolumeComponent component in instance.components)
                    {
                        copies.Add(component != null ? Object.Instantiate(component) : null);
                    }

                    instance.components = copies;
                }

                return instance;
            }
        }
    }

    public sealed class SortingGroup : Behaviour
    {
    }
}
