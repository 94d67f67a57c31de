/*
 * Stand-in for the Unity engine: UnityEngine.WaitForSecondsRealtime — makes a coroutine wait a number
 * of seconds of real time (Time.realtimeSinceStartup), whatever the time scale.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>Yielded to wait the given seconds of real time.</summary>
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float time;
        private float until = -1f;

        /// <summary>A wait of the given real seconds, counted from the first check.</summary>
        public WaitForSecondsRealtime(float time) => this.time = time;

        /// <summary>True until the seconds have passed since the coroutine began waiting.</summary>
        internal override bool keepWaiting
        {
            get
            {
                if (until < 0f) until = Time.realtimeSinceStartup + time;
                if (Time.realtimeSinceStartup < until) return true;
                until = -1f;
                return false;
            }
        }
    }
}
