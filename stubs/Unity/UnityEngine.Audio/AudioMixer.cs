// Part of the Unity stand-in: UnityEngine.Audio mixers keep their exposed parameters (see README, stubs/).
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    /// <summary>A mixer's exposed parameters as a key-value store.</summary>
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }

    public class AudioMixerGroup : Object
    {
    }
}
