/*
 * Stand-in for the Unity engine: UnityEngine.GradientColorKey.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public struct GradientColorKey
    {
        public GradientColorKey(Color col, float time) {  }
    }
}
