/*
 * Stand-in for the Unity engine: UnityEngine.Debug — named by the code, no member of it used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>The engine's log; nothing of it is used.</summary>
    public static class Debug
    {
    }
}
