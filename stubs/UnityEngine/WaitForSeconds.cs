/*
 * Stand-in for the Unity engine: UnityEngine.WaitForSeconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class WaitForSeconds : YieldInstruction
    {
        public WaitForSeconds(float seconds) {  }
    }
}
