/*
 * Stand-in for the Unity engine: UnityEngine.QualitySettings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public static class QualitySettings
    {
        public static ColorSpace activeColorSpace { get; set; }
    }
}
