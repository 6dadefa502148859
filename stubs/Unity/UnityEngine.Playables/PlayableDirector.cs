// Part of the Unity stand-in: UnityEngine.Playables director with its time and state as values (see README, stubs/).
using System;

namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused = 0,
        Playing = 1
    }

    public enum DirectorUpdateMode
    {
        DSPClock = 0,
        GameTime = 1,
        UnscaledGameTime = 2,
        Manual = 3
    }

    public class PlayableAsset : ScriptableObject
    {
    }

    /// <summary>Plays a timeline asset: its time, state and update mode; the graph has no outputs here.</summary>
    public sealed class PlayableDirector : Behaviour
    {
        public PlayableAsset playableAsset { get; set; }
        public DirectorUpdateMode timeUpdateMode { get; set; } = DirectorUpdateMode.GameTime;
        public double time { get; set; }
        public PlayState state { get; private set; }

        public event Action<PlayableDirector> played;
        public event Action<PlayableDirector> stopped;

        public void Play()
        {
            state = PlayState.Playing;
            played?.Invoke(this);
        }

        public void Stop()
        {
            state = PlayState.Paused;
            time = 0d;
            stopped?.Invoke(this);
        }

        /// <summary>Applies the timeline at the current time; with no bound outputs there is nothing to apply.</summary>
        public void Evaluate()
        {
        }

        /// <summary>Rebuilds the playable graph from the asset; the graph holds no state here.</summary>
        public void RebuildGraph()
        {
        }
    }
}
