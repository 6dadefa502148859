/*
 * Declares byte-backed enums for how an audio cue handles overflow and how a cue plays back.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using UnityEngine;
using UnityEngine.Audio;

namespace EVTATOR
{
    public enum AudioCueOverflowPolicy : byte
    {
        Reject = 0,
        ReplaceLowerPriority = 1
    }

    public enum AudioPlaybackKind : byte
    {
        OneShot = 0,
        Loop = 1,
        StartLoopStop = 2
    }
}
