using Unity.Entities;

namespace EVTATOR
{
    /// <summary>
    /// Marks a player session that belongs to a server-run bot.
    /// </summary>
    public struct BotSessionTag : IComponentData
    {
    }
}
