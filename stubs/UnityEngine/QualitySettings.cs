/*
 * Stand-in for the Unity engine: UnityEngine.QualitySettings — the colour space, linear.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>Rendering settings.</summary>
    public static class QualitySettings
    {
        /// <summary>The colour space rendering works in: linear.</summary>
        public static ColorSpace activeColorSpace { get; set; } = ColorSpace.Linear;
    }
}
