/*
 * Stand-in for the Unity engine: UnityEngine.Coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class Coroutine : YieldInstruction
    {
    }
}
