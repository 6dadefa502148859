// Part of the Unity stand-in: Unity.Scenes, imported by the game's files; no scene streaming is stood in (see README, stubs/).
namespace Unity.Scenes
{
    /// <summary>Keeps the namespace declared for the files that import it.</summary>
    internal static class SceneNamespace { }
}
