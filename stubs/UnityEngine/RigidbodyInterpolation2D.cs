/*
 * Stand-in for the Unity engine: UnityEngine.RigidbodyInterpolation2D.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public enum RigidbodyInterpolation2D
    {
        None,
        Interpolate,
    }
}
