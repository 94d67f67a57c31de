/*
 * Stand-in for the Unity engine: UnityEngine.GradientColorKey — a colour at a time of a gradient.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>A colour key.</summary>
    public struct GradientColorKey
    {
        private readonly Color color;
        private readonly float time;

        /// <summary>Holds the colour and its time in 0..1.</summary>
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }
}
