/*
 * Stand-in for the Unity engine: UnityEngine.RuntimeAnimatorController — a controller holding its clips
 * (the Animator stand-in's states).
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>An animation controller: its clips.</summary>
    public class RuntimeAnimatorController : Object
    {
        /// <summary>The clips the controller plays.</summary>
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }
}
