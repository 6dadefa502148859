/*
 * Derives four colours from one team colour: the colour itself as the surface, a pale mix toward
 * white as the core, a brightened copy as the accent, and a slightly whitened copy as the light,
 * all keeping the team colour's alpha.
 */
using System;
using UnityEngine;

namespace EVTATOR
{
    /// <summary>Четыре визуальные роли выводятся из одного командного цвета: смешением с белым и усилением яркости.</summary>
    public readonly struct TeamVisualPalette
    {
        private const float CoreTeamWeight = .45f;
        private const float AccentIntensity = 1.35f;
        private const float LightWhiteWeight = .2f;

        public Color Surface { get; }
        public Color Core { get; }
        public Color Accent { get; }
        public Color Light { get; }

        private TeamVisualPalette(Color surface, Color core, Color accent, Color light)
        {
            Surface = surface;
            Core = core;
            Accent = accent;
            Light = light;
        }

        public static TeamVisualPalette FromTeamColor(Color teamColor)
        {
            // With red (1,0,0) the core is (1,.55,.55), the accent is (1.35,0,0), whose channel
            // can exceed 1, and the light is (1,.2,.2).
            var core = Color.Lerp(Color.white, teamColor, CoreTeamWeight);
            core.a = teamColor.a;

            // Multiplying a Color scales its alpha too, so alpha is restored afterwards.
            var accent = teamColor * AccentIntensity;
            accent.a = teamColor.a;

            var light = Color.Lerp(teamColor, Color.white, LightWhiteWeight);
            light.a = teamColor.a;

            return new TeamVisualPalette(teamColor, core, accent, light);
        }

        public Color GetColor(TeamVisualColorRole role)
        {
            return role switch
            {
                TeamVisualColorRole.Surface => Surface,
                TeamVisualColorRole.Core => Core,
                TeamVisualColorRole.Accent => Accent,
                TeamVisualColorRole.Light => Light,
                _ => throw new ArgumentOutOfRangeException(nameof(role), role, null)
            };
        }
    }
}
