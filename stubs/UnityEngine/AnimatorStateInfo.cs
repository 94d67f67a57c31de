/*
 * Stand-in for the Unity engine: UnityEngine.AnimatorStateInfo — what the Animator stand-in tells of its
 * current state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>A state of an Animator at one moment.</summary>
    public struct AnimatorStateInfo
    {
        internal AnimatorStateInfo(int fullPathHash, float length, float normalizedTime)
        {
            this.fullPathHash = fullPathHash;
            this.length = length;
            this.normalizedTime = normalizedTime;
        }

        /// <summary>The hash of the state's name.</summary>
        public int fullPathHash { get; }

        /// <summary>The state's length in seconds.</summary>
        public float length { get; }

        /// <summary>Time into the state in lengths (1 is one play through).</summary>
        public float normalizedTime { get; }
    }
}
