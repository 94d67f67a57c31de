/*
 * Stand-in for the Unity engine: UnityEngine.Experimental.Rendering.GraphicsFormat.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
    }
}
