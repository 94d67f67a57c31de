/*
 * Stand-in for the Unity engine: UnityEngine.GradientAlphaKey.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public struct GradientAlphaKey
    {
        public GradientAlphaKey(float alpha, float time) {  }
    }
}
