/*
 * Stand-in for the Unity engine: UnityEngine.Experimental.Rendering.GraphicsFormatUtility.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine.Experimental.Rendering
{
    public static class GraphicsFormatUtility
    {
        public static bool IsSRGBFormat(GraphicsFormat format) => default;
    }
}
