/*
 * Stand-in for the Unity engine: UnityEngine.AnimationCurve.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class AnimationCurve
    {
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) => default;
        public AnimationCurve(params Keyframe[] keys) {  }
    }
}
