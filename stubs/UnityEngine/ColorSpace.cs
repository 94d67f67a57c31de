/*
 * Stand-in for the Unity engine: UnityEngine.ColorSpace.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public enum ColorSpace
    {
        Linear,
    }
}
