/*
 * Stand-in for the Unity engine: UnityEngine.GradientAlphaKey — an alpha at a time of a gradient.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>An alpha key.</summary>
    public struct GradientAlphaKey
    {
        private readonly float alpha, time;

        /// <summary>Holds the alpha and its time in 0..1.</summary>
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }
}
