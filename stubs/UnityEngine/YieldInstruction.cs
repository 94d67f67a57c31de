/*
 * Stand-in for the Unity engine: UnityEngine.YieldInstruction — the base of what a coroutine yields to wait.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>Something a coroutine yields to wait on.</summary>
    public class YieldInstruction
    {
    }
}
