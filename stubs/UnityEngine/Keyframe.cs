/*
 * Stand-in for the Unity engine: UnityEngine.Keyframe.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public struct Keyframe
    {
        public Keyframe(float time, float value) {  }
    }
}
