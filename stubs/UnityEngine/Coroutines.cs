// Part of the plain stand-in for the Unity engine: coroutine handles and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object waitingOn;
        private int yieldFrame;
        private float resumeTime;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            stack.Push(routine);
        }

        /// <summary>
        /// Yielding null (or anything unknown) waits one frame, WaitForSeconds waits on Time.time,
        /// a Coroutine waits for its end (resuming as soon as it ends), an IEnumerator runs nested.
        /// </summary>
        internal bool Ready => waitingOn switch
        {
            Coroutine other => other.done,
            WaitForSeconds _ => Time.frame > yieldFrame && Time.time >= resumeTime,
            _ => Time.frame > yieldFrame
        };

        internal void Advance()
        {
            while (!done && stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    done = true;
                    return;
                }
                if (!moved)
                {
                    stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                waitingOn = top.Current;
                yieldFrame = Time.frame;
                resumeTime = waitingOn is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
                return;
            }
            done = true;
            foreach (Coroutine waiting in StandIn.PlayerLoop.coroutines.ToArray())
            {
                if (!waiting.done && waiting.waitingOn == this)
                {
                    waiting.Advance();
                }
            }
        }
    }
}
