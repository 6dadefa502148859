/*
 * Reduces a command request to a 32-bit fingerprint built from its kind and one payload component.
 * Payload types are checked in a fixed order, and the first one present is packed with the kind
 * into a uint2, uint3 or uint4 and passed to math.hash. A request carrying none of these payloads
 * hashes the kind with 0.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace EVTATOR
{
    public static class ServerCommandRequestFingerprint
    {
        public static uint Calculate(EntityManager entityManager, Entity entity, ServerCommandKind kind)
        {
            // The kind's value is offset by one, so kind 0 enters the hash as 1 and kind 5 as 6.
            uint kindHash = (uint)kind + 1U;
            // Only the first payload found is hashed, so an entity carrying two payload types is
            // fingerprinted by whichever is checked earlier.
            if (entityManager.HasComponent<ServerCommandSessionPayload>(entity))
            {
                ServerCommandSessionPayload payload = entityManager.GetComponentData<ServerCommandSessionPayload>(entity);
                return math.hash(new uint2(kindHash, payload.TargetSessionId));
            }

            if (entityManager.HasComponent<ServerCommandResourcePayload>(entity))
            {
                ServerCommandResourcePayload payload = entityManager.GetComponentData<ServerCommandResourcePayload>(entity);
                // The (uint) cast keeps the bit pattern of a negative int, so -1 enters as
                // 4294967295 and signed values stay distinct.
                return math.hash(new uint3(kindHash, payload.TargetSessionId, (uint)payload.Value));
            }

            if (entityManager.HasComponent<ServerCommandLevelPayload>(entity))
            {
                ServerCommandLevelPayload payload = entityManager.GetComponentData<ServerCommandLevelPayload>(entity);
                return math.hash(new uint3(kindHash, payload.TargetSessionId, (uint)payload.Levels));
            }

            if (entityManager.HasComponent<ServerCommandShipPayload>(entity))
            {
                ServerCommandShipPayload payload = entityManager.GetComponentData<ServerCommandShipPayload>(entity);
                // The definition id enters only through GetHashCode, so two ids with equal hash
                // codes give the same input.
                return math.hash(new uint3(kindHash, payload.TargetSessionId, (uint)payload.DefinitionId.GetHashCode()));
            }

            if (entityManager.HasComponent<ServerCommandTeleportPayload>(entity))
            {
                ServerCommandTeleportPayload payload = entityManager.GetComponentData<ServerCommandTeleportPayload>(entity);
                return math.hash(new uint3(kindHash, payload.TargetSessionId, payload.DestinationSessionId));
            }

            if (entityManager.HasComponent<ServerCommandPositionPayload>(entity))
            {
                ServerCommandPositionPayload payload = entityManager.GetComponentData<ServerCommandPositionPayload>(entity);
                // math.asuint takes each float's raw bits, so 0.0 and -0.0 produce different
                // fingerprints.
                return math.hash(new uint4(
                    kindHash,
                    payload.TargetSessionId,
                    math.asuint(payload.Position.x),
                    math.asuint(payload.Position.y)));
            }

            if (entityManager.HasComponent<ServerCommandBotCountPayload>(entity))
            {
                ServerCommandBotCountPayload payload = entityManager.GetComponentData<ServerCommandBotCountPayload>(entity);
                return math.hash(new uint3(kindHash, payload.TeamId, (uint)payload.Count));
            }

            if (entityManager.HasComponent<ServerCommandTeamPayload>(entity))
            {
                ServerCommandTeamPayload payload = entityManager.GetComponentData<ServerCommandTeamPayload>(entity);
                return math.hash(new uint3(kindHash, payload.TargetSessionId, payload.TeamId));
            }

            // Without a payload, requests of the same kind always share one fingerprint.
            return math.hash(new uint2(kindHash, 0U));
        }
    }
}
