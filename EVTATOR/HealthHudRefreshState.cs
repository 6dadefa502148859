/*
 * A change detector for HUD health. Observe returns true on the first call, and afterwards
 * whenever current or maximum differs exactly from the last pair. Invalidate forces the next
 * Observe to return true.
 */
namespace EVTATOR
{
    internal struct HealthHudRefreshState
    {
        private float current;
        private float maximum;
        private bool initialized;

        public bool Observe(float nextCurrent, float nextMaximum)
        {
            if (initialized && current == nextCurrent && maximum == nextMaximum)
            {
                return false;
            }

            current = nextCurrent;
            maximum = nextMaximum;
            initialized = true;
            return true;
        }

        public void Invalidate()
        {
            initialized = false;
        }
    }
}
