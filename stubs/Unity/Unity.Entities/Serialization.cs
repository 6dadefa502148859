// Part of the Unity stand-in: Unity.Entities.Serialization, imported by the game's files; no scene serialization is stood in (see README, stubs/).
namespace Unity.Entities.Serialization
{
    /// <summary>Keeps the namespace declared for the files that import it.</summary>
    internal static class SerializationNamespace { }
}
