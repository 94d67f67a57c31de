/*
 * Stand-in for the Unity engine: UnityEngine.WaitForFixedUpdate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class WaitForFixedUpdate : YieldInstruction
    {
        public WaitForFixedUpdate() {  }
    }
}
