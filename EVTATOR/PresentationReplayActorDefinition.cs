/*
 * Immutable identity of one actor in a presentation replay: id, kind, definition id, team and
 * whether it is the local player; a null definition id is stored as an empty string.
 */
namespace EVTATOR
{
    public readonly struct PresentationReplayActorDefinition
    {
        public PresentationReplayActorDefinition(
            int actorId,
            PresentationReplayActorKind kind,
            string definitionId,
            byte teamId,
            bool isLocalPlayer)
        {
            ActorId = actorId;
            Kind = kind;
            DefinitionId = definitionId ?? string.Empty;
            TeamId = teamId;
            IsLocalPlayer = isLocalPlayer;
        }

        public int ActorId { get; }
        public PresentationReplayActorKind Kind { get; }
        public string DefinitionId { get; }
        public byte TeamId { get; }
        public bool IsLocalPlayer { get; }
    }
}
