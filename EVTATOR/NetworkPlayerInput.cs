/*
 * Per-tick player command input, plus the fire control mode enum with Manual as 0.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using UnityEngine;

namespace EVTATOR
{
    public struct NetworkPlayerInput : IInputComponentData
    {
        [GhostField]
        public float2 Move;

        [GhostField]
        public float2 AimWorldPosition;

        [GhostField]
        public bool Fire;

        /// <summary>
        /// InputEvent counts presses, so a one-tick toggle is not lost when input is sampled over
        /// several ticks. These and HoldDronePosition have no GhostField.
        /// </summary>
        public InputEvent ToggleFireControlMode;

        public InputEvent ToggleDroneDock;

        public InputEvent ClearDroneTarget;

        public InputEvent SelectDroneTarget;

        public bool HoldDronePosition;
    }

    public enum FireControlMode : byte
    {
        Manual,
        Automatic
    }
}
