/*
 * Stand-in for the Unity engine: UnityEngine.WaitForSeconds — makes a coroutine wait a number of seconds
 * of game time (Time.time).
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>Yielded to wait the given seconds of game time.</summary>
    public class WaitForSeconds : YieldInstruction
    {
        /// <summary>How long to wait.</summary>
        internal readonly float seconds;

        /// <summary>A wait of the given seconds.</summary>
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }
}
