/*
 * Serializable strengths of the core, plume and spark layers for one maneuver group, stored as
 * private fields with read-only accessors. EngineExhaustVfxMath clamps each to 0..1 when used, so
 * values above 1 act as 1 and non-finite values as 0.
 */
using System;
using UnityEngine;

namespace EVTATOR
{
    [Serializable]
    public struct EngineExhaustLayerWeights
    {
        [SerializeField, Tooltip("Относительная сила светлого ядра для этой группы манёвров.")]
        private float core;
        [SerializeField, Tooltip("Относительная сила командно окрашенной плазменной оболочки.")]
        private float plume;
        [SerializeField, Tooltip("Относительная сила искр; ноль полностью отключает слой.")]
        private float sparks;

        public EngineExhaustLayerWeights(float core, float plume, float sparks)
        {
            this.core = core;
            this.plume = plume;
            this.sparks = sparks;
        }

        public float Core => core;
        public float Plume => plume;
        public float Sparks => sparks;
    }
}
