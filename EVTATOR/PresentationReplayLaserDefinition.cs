/*
 * Immutable identity of one recorded laser: id, weapon definition id and team; a null weapon id
 * becomes an empty string.
 */
namespace EVTATOR
{
    public readonly struct PresentationReplayLaserDefinition
    {
        public PresentationReplayLaserDefinition(
            int laserId,
            string weaponDefinitionId,
            byte teamId)
        {
            LaserId = laserId;
            WeaponDefinitionId = weaponDefinitionId ?? string.Empty;
            TeamId = teamId;
        }

        public int LaserId { get; }
        public string WeaponDefinitionId { get; }
        public byte TeamId { get; }
    }
}
