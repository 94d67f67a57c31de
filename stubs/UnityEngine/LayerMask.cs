/*
 * Stand-in for the Unity engine: UnityEngine.LayerMask.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public struct LayerMask
    {
        public static int GetMask(params string[] names) => default;
        public static string LayerToName(int layer) => default;
    }
}
