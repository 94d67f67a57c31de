/*
 * Stand-in for the Unity engine: UnityEngine.AnimationClip — a clip with a name and a length; no curves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>An animation clip; only its length is kept.</summary>
    public class AnimationClip : Object
    {
        /// <summary>The clip's length in seconds.</summary>
        public float length { get; set; }
    }
}
