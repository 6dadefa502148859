/*
 * Names seven interaction categories and a matching bit mask, and stores an entity's category as a
 * replicated byte enum.
 */
using System;
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    public enum InteractionCategory : byte
    {
        Ship,
        Asteroid,
        Projectile,
        Base,
        Turret,
        Drone,
        Debris,
        /// <summary>
        /// Count is 7, the number of categories, not a category itself.
        /// </summary>
        Count
    }

    [Flags]
    public enum InteractionCategoryMask : uint
    {
        None = 0,
        Ship = 1,
        Asteroid = 2,
        Projectile = 4,
        Base = 8,
        Turret = 16,
        Drone = 32,
        Debris = 64,
        All = 127
    }

    public struct InteractionCategoryId : IComponentData
    {
        [GhostField]
        public InteractionCategory Value;
    }
}
