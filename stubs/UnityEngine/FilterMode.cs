/*
 * Stand-in for the Unity engine: UnityEngine.FilterMode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public enum FilterMode
    {
        Bilinear,
    }
}
