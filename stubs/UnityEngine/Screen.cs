/*
 * Stand-in for the Unity engine: UnityEngine.Screen — a 1920 by 1080 screen; a host may set
 * another size.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>The screen's size in pixels.</summary>
    public static class Screen
    {
        /// <summary>The height in pixels.</summary>
        public static int height { get; set; } = 1080;
        /// <summary>The width in pixels.</summary>
        public static int width { get; set; } = 1920;
    }
}
