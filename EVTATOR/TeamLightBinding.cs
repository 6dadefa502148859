/*
 * Sets a URP 2D light's color, and does nothing when the light is null.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace EVTATOR
{
    public static class TeamLightBinding
    {
        public static void Apply(Light2D light, Color color)
        {
            if (light != null)
            {
                light.color = color;
            }
        }
    }
}
