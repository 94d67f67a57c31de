/*
 * Stand-in for the Unity engine: UnityEngine.CustomYieldInstruction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public abstract class CustomYieldInstruction
    {
    }
}
