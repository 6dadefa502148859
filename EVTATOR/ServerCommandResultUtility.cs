/*
 * Succeed and Reject both go through one private Complete, which writes the request's whole
 * ServerCommandResult in a single call. Succeed always pairs Succeeded with code Ok, while Reject
 * pairs Rejected with the code the caller passes.
 */
using Unity.Collections;
using Unity.Entities;

namespace EVTATOR
{
    /// <summary>
    /// Writes the final result onto a request. SetComponentData requires the request to already
    /// have ServerCommandResult.
    /// </summary>
    public static class ServerCommandResultUtility
    {
        public static void Succeed(
            EntityManager entityManager,
            Entity request,
            double completedAt,
            string message)
        {
            Complete(
                entityManager,
                request,
                ServerCommandStatus.Succeeded,
                ServerCommandCode.Ok,
                completedAt,
                message);
        }

        /// <summary>
        /// The caller picks the code, such as NotFound or InvalidArgument, but the status is always
        /// Rejected.
        /// </summary>
        public static void Reject(
            EntityManager entityManager,
            Entity request,
            ServerCommandCode code,
            double completedAt,
            string message)
        {
            Complete(
                entityManager,
                request,
                ServerCommandStatus.Rejected,
                code,
                completedAt,
                message);
        }

        private static void Complete(
            EntityManager entityManager,
            Entity request,
            ServerCommandStatus status,
            ServerCommandCode code,
            double completedAt,
            string message)
        {
            // The whole struct is replaced, so no field from an earlier result survives, and the
            // message is stored as fixed-capacity text inside the component.
            entityManager.SetComponentData(request, new ServerCommandResult
            {
                Status = status,
                Code = code,
                Message = new FixedString128Bytes(message),
                CompletedAt = completedAt
            });
        }
    }
}
