/*
 * An immutable result of admitting a sound to a voice: whether it was accepted, which voice index
 * it got, and whether an existing voice was evicted to make room.
 */
namespace EVTATOR
{
    /// <summary>Pure result of presentation-only voice admission.</summary>
    public readonly struct AudioAdmissionDecision
    {
        public AudioAdmissionDecision(bool accepted, int voiceIndex, bool evicted)
        {
            Accepted = accepted;
            VoiceIndex = voiceIndex;
            Evicted = evicted;
        }

        public bool Accepted { get; }
        public int VoiceIndex { get; }
        public bool Evicted { get; }
    }
}
