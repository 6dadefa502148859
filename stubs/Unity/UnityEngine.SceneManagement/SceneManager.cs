// Part of the Unity stand-in: UnityEngine.SceneManagement; no engine scenes ship, so a loaded scene is empty (see README, stubs/).
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        private readonly int buildIndex;

        internal Scene(int buildIndex) { this.buildIndex = buildIndex; }

        /// <summary>True once its load operation has finished.</summary>
        public bool isLoaded => SceneManager.Loads.TryGetValue(buildIndex, out SceneManager.LoadOperation load) && load.IsDone;
    }

    public static class SceneManager
    {
        /// <summary>A scene load: it finishes on the next frame (the scene has no content to load).</summary>
        internal sealed class LoadOperation : AsyncOperation
        {
            private readonly int startFrame = Time.frameCount;

            internal override bool IsDone => Time.frameCount > startFrame;
        }

        internal static readonly Dictionary<int, LoadOperation> Loads = new Dictionary<int, LoadOperation>();

        public static Scene GetSceneByBuildIndex(int sceneBuildIndex) => new Scene(sceneBuildIndex);

        /// <summary>Starts loading the scene; only additive loads are made by the game, so no scene is unloaded.</summary>
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            var load = new LoadOperation();
            Loads[sceneBuildIndex] = load;
            return load;
        }
    }
}
