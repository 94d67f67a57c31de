/*
 * Stand-in for the Unity engine: UnityEngine.AnimationCurve — a curve by keys, held only.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>A curve through keys.</summary>
    public class AnimationCurve
    {
        private readonly Keyframe[] keys;

        /// <summary>A curve from valueStart at timeStart to valueEnd at timeEnd, easing in and out.</summary>
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
            => new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        /// <summary>A curve through the keys.</summary>
        public AnimationCurve(params Keyframe[] keys) { this.keys = (Keyframe[])keys.Clone(); }
    }
}
