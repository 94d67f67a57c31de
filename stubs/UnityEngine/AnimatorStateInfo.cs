/*
 * Stand-in for the Unity engine: UnityEngine.AnimatorStateInfo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public int fullPathHash { get => default; set { } }
        public float length { get => default; set { } }
        public float normalizedTime { get => default; set { } }
    }
}
