/*
 * Stand-in for the Unity engine: UnityEngine.YieldInstruction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class YieldInstruction
    {
    }
}
