// Part of the Unity stand-in: coroutines and the yield instructions the game uses (see README, stubs/).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    /// <summary>A running routine; nested IEnumerator yields run inside it, as Unity runs them.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object waitingFor;
        private int steppedFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            stack.Push(routine);
            Lifecycle.Coroutines.Add(this);
        }

        internal MonoBehaviour Owner { get; }
        internal bool IsDone { get; private set; }

        internal void Stop()
        {
            IsDone = true;
            Owner.Coroutines.Remove(this);
            Lifecycle.Coroutines.Remove(this);
        }

        /// <summary>Ready to resume: once a frame, when what it waits for is over.</summary>
        internal bool Ready()
        {
            return !IsDone && steppedFrame != Time.frameCount && WaitOver();
        }

        private bool WaitOver()
        {
            switch (waitingFor)
            {
                case CustomYieldInstruction custom:
                    return !custom.keepWaiting;
                case AsyncOperation operation:
                    return operation.IsDone;
                case Coroutine other:
                    return other.IsDone;
                default:
                    return true;
            }
        }

        /// <summary>Runs the routine to its next yield.</summary>
        internal void Step()
        {
            steppedFrame = Time.frameCount;
            waitingFor = null;
            while (!IsDone)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception, Owner);
                    Stop();
                    return;
                }

                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0)
                    {
                        Stop();
                    }

                    continue;
                }

                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }

                waitingFor = current;
                if (current is CustomYieldInstruction || current is AsyncOperation || current is Coroutine)
                {
                    if (WaitOver())
                    {
                        continue;
                    }
                }

                return;
            }
        }
    }

    /// <summary>
    /// Unity's CustomYieldInstruction implements IEnumerator, with MoveNext returning keepWaiting.
    /// This one does not, so only Coroutine's type checks recognise it.
    /// </summary>
    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    /// <summary>Waits in real time; reusable, the wait starts when a routine first asks.</summary>
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private double waitUntil = -1d;

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                double now = Time.realtimeSinceStartupAsDouble;
                if (waitUntil < 0d)
                {
                    waitUntil = now + waitTime;
                }

                if (now < waitUntil)
                {
                    return true;
                }

                waitUntil = -1d;
                return false;
            }
        }
    }

    /// <summary>A background operation a routine can yield on until it is done.</summary>
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Unity exposes a public isDone, along with progress and a completed event. Here the flag
        /// is internal and this base always reports done, so a routine that yields a plain
        /// AsyncOperation resumes at once.
        /// </summary>
        internal virtual bool IsDone => true;
    }
}
