// Part of the Unity stand-in: UnityEngine.Scripting attribute, inert (no code stripping here) (see README, stubs/).
using System;

namespace UnityEngine.Scripting
{
    public sealed class PreserveAttribute : Attribute
    {
    }
}
