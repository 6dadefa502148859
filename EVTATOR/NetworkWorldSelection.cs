/*
 * Checks WorldFlags bits. HasAllFlags is true only when every required bit is set in the actual
 * flags. IsClientWorld applies this test for GameClient to a created world and returns false for
 * null.
 */
using Unity.Entities;

namespace EVTATOR
{
    /// <summary>Non-Unity compatibility checks for client endpoint authoring.</summary>
    public static class NetworkWorldSelection
    {
        public static bool HasAllFlags(WorldFlags actual, WorldFlags required)
        {
            return (actual & required) == required;
        }

        public static bool IsClientWorld(World world)
        {
            return world is { IsCreated: true } &&
                HasAllFlags(world.Flags, WorldFlags.GameClient);
        }
    }
}
