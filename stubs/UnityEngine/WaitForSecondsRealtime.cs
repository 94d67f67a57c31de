/*
 * Stand-in for the Unity engine: UnityEngine.WaitForSecondsRealtime.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public WaitForSecondsRealtime(float time) {  }
    }
}
