// Part of the Unity stand-in: AOT.MonoPInvokeCallbackAttribute, inert (see README, stubs/).
using System;

namespace AOT
{
    /// <summary>Marks a static method called back from native code through a delegate of the given type.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type)
        {
        }
    }
}
