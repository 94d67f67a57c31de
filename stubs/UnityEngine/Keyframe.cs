/*
 * Stand-in for the Unity engine: UnityEngine.Keyframe — a value at a time of an animation curve.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>A curve key.</summary>
    public struct Keyframe
    {
        private readonly float time, value;

        /// <summary>Holds the time and the value.</summary>
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }
}
