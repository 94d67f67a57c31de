/*
 * Stand-in for the Unity engine: UnityEngine.Experimental.Rendering.GraphicsFormatUtility — format
 * queries. The stand-in's textures keep their values as written, with no sRGB encoding, so no
 * format is sRGB.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine.Experimental.Rendering
{
    /// <summary>Graphics format queries.</summary>
    public static class GraphicsFormatUtility
    {
        /// <summary>Whether the format stores sRGB-encoded values: never, here.</summary>
        public static bool IsSRGBFormat(GraphicsFormat format) => false;
    }
}
