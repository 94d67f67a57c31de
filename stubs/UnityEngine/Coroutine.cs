/*
 * Stand-in for the Unity engine: UnityEngine.Coroutine — a running coroutine of a script. It runs up to
 * each yield and waits on what was yielded: null (the next frame), WaitForSeconds (game time),
 * WaitForFixedUpdate (the next fixed step), another coroutine or an IEnumerator (until it ends; a
 * CustomYieldInstruction or an AsyncOperationHandle is one). The frame step resumes the waiting ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
namespace UnityEngine
{
    /// <summary>A coroutine started by MonoBehaviour.StartCoroutine.</summary>
    public class Coroutine : YieldInstruction
    {
        /// <summary>The coroutines not yet ended, in order of starting.</summary>
        internal static readonly List<Coroutine> Running = new List<Coroutine>();

        /// <summary>How many fixed steps have run; a WaitForFixedUpdate waits for the next.</summary>
        internal static int FixedSteps;

        private readonly MonoBehaviour owner;
        private readonly IEnumerator routine;
        private readonly List<Coroutine> waiters = new List<Coroutine>();
        private object waitingOn;
        private int since;
        private float until;
        private bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            Running.Add(this);
        }

        /// <summary>Runs the coroutine up to its next yield, and on through yields that need no wait.</summary>
        internal void Advance()
        {
            while (!done)
            {
                bool more;
                try
                {
                    more = routine.MoveNext();
                }
                catch
                {
                    done = true;
                    Running.Remove(this);
                    throw;
                }
                if (!more)
                {
                    End();
                    return;
                }
                waitingOn = routine.Current;
                switch (waitingOn)
                {
                    case WaitForFixedUpdate:
                        since = FixedSteps;
                        return;
                    case WaitForSeconds wait:
                        since = Time.frameCount;
                        until = Time.time + wait.seconds;
                        return;
                    case IEnumerator inner:
                        var child = new Coroutine(owner, inner);
                        child.Advance();
                        if (!WaitFor(child)) continue;
                        return;
                    case Coroutine other:
                        if (!WaitFor(other)) continue;
                        return;
                    default:
                        since = Time.frameCount;
                        return;
                }
            }
        }

        /// <summary>Waits for another coroutine to end; false if it already has.</summary>
        private bool WaitFor(Coroutine other)
        {
            if (other.done) return false;
            waitingOn = other;
            other.waiters.Add(this);
            return true;
        }

        /// <summary>Ends the coroutine and resumes the coroutines that waited for it.</summary>
        private void End()
        {
            done = true;
            Running.Remove(this);
            foreach (var waiter in waiters) waiter.Advance();
        }

        /// <summary>Resumes, in order, the coroutines whose wait is over: in the fixed step those waiting for it, otherwise the rest.</summary>
        internal static void ResumeDue(bool fixedStep)
        {
            foreach (var co in Running.ToList())
            {
                if (co.done) continue;
                var due = co.waitingOn switch
                {
                    WaitForFixedUpdate => fixedStep && FixedSteps > co.since,
                    WaitForSeconds => !fixedStep && Time.frameCount > co.since && Time.time >= co.until,
                    Coroutine => false,
                    _ => !fixedStep && Time.frameCount > co.since,
                };
                if (due) co.Advance();
            }
        }

        /// <summary>Stops every coroutine of the script (it was destroyed or its object went inactive).</summary>
        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var co in Running.Where(c => ReferenceEquals(c.owner, owner)).ToList())
            {
                co.done = true;
                Running.Remove(co);
            }
        }
    }
}
