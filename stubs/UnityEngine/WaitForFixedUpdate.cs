/*
 * Stand-in for the Unity engine: UnityEngine.WaitForFixedUpdate — makes a coroutine wait for the next
 * fixed step (it resumes after the FixedUpdate messages).
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>Yielded to wait for the next fixed step.</summary>
    public class WaitForFixedUpdate : YieldInstruction
    {
        /// <summary>A wait for the next fixed step.</summary>
        public WaitForFixedUpdate() {  }
    }
}
