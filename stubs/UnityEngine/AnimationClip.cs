/*
 * Stand-in for the Unity engine: UnityEngine.AnimationClip.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; set; }
    }
}
