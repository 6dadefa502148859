/*
 * Records the outcome of a capacity probe, in which one more client tries to join an arena, and
 * turns it into a one-line JSON log entry; the probe counts as passed only when admission was
 * refused as full.
 */
namespace EVTATOR;

public readonly struct ArenaLoadCapacityProbeResult
{
    private ArenaLoadCapacityProbeResult(PlayerAdmissionResultCode admissionCode, int clientIndex)
    {
        AdmissionCode = admissionCode;
        ClientIndex = clientIndex;
    }

    public PlayerAdmissionResultCode AdmissionCode { get; }

    public int ClientIndex { get; }

    /// <summary>
    /// A normal admission or any other code counts as an unexpected result, because the probe
    /// exists to see the server turn a client away.
    /// </summary>
    public bool IsSuccess => AdmissionCode == PlayerAdmissionResultCode.ServerFull;

    public static ArenaLoadCapacityProbeResult FromAdmission(
        PlayerAdmissionResultCode admissionCode,
        int clientIndex)
    {
        return new ArenaLoadCapacityProbeResult(admissionCode, clientIndex);
    }

    public string ToStructuredLog()
    {
        // The JSON is built by hand: the admission code appears by its enum name, and passed is a
        // bare boolean.
        return
            "{" +
            "\"event\":\"arena_load_capacity_probe\"," +
            $"\"client_index\":{ClientIndex}," +
            $"\"admission\":\"{AdmissionCode}\"," +
            $"\"result\":\"{(IsSuccess ? "server_full" : "unexpected_admission")}\"," +
            $"\"passed\":{(IsSuccess ? "true" : "false")}" +
            "}";
    }
}
