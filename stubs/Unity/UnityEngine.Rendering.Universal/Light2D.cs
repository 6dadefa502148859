// Part of the Unity stand-in: URP 2D lights and post-processing effects keep their values (see README, stubs/).
using UnityEngine.Rendering;

namespace UnityEngine.Rendering.Universal
{
    public sealed class Light2D : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
    }

    public sealed class Bloom : VolumeComponent
    {
        public MinFloatParameter intensity = new MinFloatParameter(0f, 0f);
    }
}
