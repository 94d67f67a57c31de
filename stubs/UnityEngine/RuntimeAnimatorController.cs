/*
 * Stand-in for the Unity engine: UnityEngine.RuntimeAnimatorController.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; }
    }
}
