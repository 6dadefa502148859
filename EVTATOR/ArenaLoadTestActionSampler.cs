namespace EVTATOR
{
    /// <summary>
    /// Deterministic xorshift32 sampler that yields values in [0,1) from a
    /// seed, so the same seed always produces the same sequence.
    /// </summary>
    public struct ArenaLoadTestActionSampler
    {
        private uint _state;

        public ArenaLoadTestActionSampler(int seed)
        {
            _state = unchecked((uint)seed);
            // Xorshift never leaves the all-zero state, so a zero seed is swapped for a fixed
            // nonzero constant.
            if (_state == 0)
            {
                _state = 0x9E3779B9u;
            }
        }

        public double NextUnitDouble()
        {
            uint x = _state;
            // Shifts 13, 17, 5 form the xorshift32 triple; other triples can give shorter cycles.
            x ^= x << 13;
            x ^= x >> 17;
            x ^= x << 5;
            _state = x;
            // Keeps the top 24 bits and scales by 2^-24, so results run from 0 up to 1 - 2^-24 and
            // never reach 1.
            return (x >> 8) * (1.0 / 16777216.0);
        }
    }
}
