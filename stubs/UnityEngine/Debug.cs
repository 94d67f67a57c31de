/*
 * Stand-in for the Unity engine: UnityEngine.Debug.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public static class Debug
    {
    }
}
