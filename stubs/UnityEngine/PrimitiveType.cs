/*
 * Stand-in for the Unity engine: UnityEngine.PrimitiveType.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public enum PrimitiveType
    {
        Quad,
    }
}
