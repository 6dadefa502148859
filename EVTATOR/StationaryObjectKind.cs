/*
 * Declares an enum that tells a base apart from a defense turret.
 */
using Unity.Entities;
using UnityEngine;

namespace EVTATOR
{
    public enum StationaryObjectKind
    {
        Base = 0,
        DefenseTurret = 1
    }
}
