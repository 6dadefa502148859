/*
 * Times an upgrade reminder: positive points start a delay once, e.g. at time 10 with delay 5 it
 * shows from 15 while no panel or menu is open; zero points reset it.
 */
using UnityEngine;

namespace EVTATOR
{
    internal struct UpgradeReminderState
    {
        bool armed;
        float readyAt;

        public bool ShouldShow(
            int points,
            float now,
            float delay,
            bool panelVisible,
            bool menuVisible)
        {
            if (points <= 0)
            {
                Reset();
                return false;
            }

            if (!armed)
            {
                armed = true;
                readyAt = now + delay;
            }

            return now >= readyAt && !panelVisible && !menuVisible;
        }

        public void Reset()
        {
            armed = false;
            readyAt = 0;
        }
    }
}
